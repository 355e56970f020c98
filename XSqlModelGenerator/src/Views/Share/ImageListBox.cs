/*
 * A ListBox that, once given an image, owner-draws each row as that image followed by the item's
 * text, and otherwise falls back to the base drawing. Setting the image also sizes every row to
 * the image's height.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace XSqlModelGenerator.Views.Share {
    public class ImageListBox : ListBox {
        private Image _ItemIamge;

        public ImageListBox() {
          // Fixed owner drawing gives all rows one shared ItemHeight and routes painting through
          // OnDrawItem.
          DrawMode = DrawMode.OwnerDrawFixed;
        }

        public Image ItemIamge {
            get
            {
                return _ItemIamge;
            }
            set
            {
                _ItemIamge = value;
                // A null image leaves ItemHeight unchanged.
                if (value != null) ItemHeight = value.Height;   
            }
        }
        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e) {
          if (_ItemIamge == null)
          {
            base.OnDrawItem(e);
          }
          else
          {
            e.DrawBackground();
            e.DrawFocusRectangle();
            // Index can be -1, for example when the list is empty.
            if (e.Index >= Items.Count || e.Index <= -1 ) return;
            var item = Items[e.Index];
            if (item == null) return;
            String value = item.ToString();
            var rect = e.Bounds;
            var imgSize = _ItemIamge.Size;
            e.Graphics.DrawImage(_ItemIamge, rect.Left, rect.Top);
            // Text starts right of the image; a 16-pixel-wide image puts it at Left + 16.
            e.Graphics.DrawString(value, e.Font,(Brush)(new SolidBrush(e.ForeColor)), rect.Left + imgSize.Width, rect.Top);

            base.OnDrawItem(e);
          }
        }
    }
}
