// STAND-IN for Visual Studio's named commands and command bars that 022 XSqlModelGenerator
// calls while it sets up its menu item (see StandIn.cs): Commands2.AddNamedCommand2, the command
// list, Command.AddControl, and the fixed bars "MenuBar" (Tools) and "Context Menus" (Project and
// Solution Context Menus: Project, Solution, Folder, Item, Reference Root).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStandIn
{
    public class CommandsModel
    {
        private readonly List<EnvDTE.Command> _Commands = new List<EnvDTE.Command>();

        /// <summary>The full name is "ProgID.name"; a name added twice throws ArgumentException, as in Visual Studio.</summary>
        public EnvDTE.Command AddNamedCommand2(EnvDTE.AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGuids, int status, int style, EnvDTE80.vsCommandControlType controlType)
        {
            string fullName = "XSqlModelGenerator.Connect." + name;
            if (_Commands.Any(c => c.Name == fullName)) throw new ArgumentException("The command already exists: " + fullName);
            var command = StandIn.Of<EnvDTE.Command>(new CommandModel(fullName, buttonText));
            _Commands.Add(command);
            return command;
        }

        public IEnumerator GetEnumerator() { return _Commands.GetEnumerator(); }
        public int Count { get { return _Commands.Count; } }
    }

    public class CommandModel
    {
        public CommandModel(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; }

        /// <summary>Places a button for the command on the bar (position 1-based).</summary>
        public object AddControl(object owner, int position)
        {
            var bar = (CommandBarModel)StandIn.Target(owner);
            var button = new ControlModel(Text, null);
            bar.Items.Insert(Math.Max(0, Math.Min(position - 1, bar.Items.Count)), button);
            return button.Self;
        }
    }

    public class CommandBarModel
    {
        public CommandBarModel(string name) { Name = name; Self = StandIn.Of<CommandBar>(this); }
        public CommandBar Self { get; }
        public string Name { get; }
        public List<ControlModel> Items { get; } = new List<ControlModel>();
        public CommandBarControls Controls { get { return StandIn.Of<CommandBarControls>(new ControlsModel(this)); } }

        /// <summary>The bars Visual Studio has under these fixed names.</summary>
        public static BarsModel VisualStudioBars()
        {
            var menu = new CommandBarModel("MenuBar");
            menu.Items.Add(new ControlModel("Tools", new CommandBarModel("Tools")));
            var context = new CommandBarModel("Context Menus");
            var projectAndSolution = new CommandBarModel("Project and Solution Context Menus");
            foreach (var name in new[] { "Project", "Solution", "Folder", "Item", "Reference Root" })
                projectAndSolution.Items.Add(new ControlModel(name, new CommandBarModel(name)));
            context.Items.Add(new ControlModel(projectAndSolution.Name, projectAndSolution));
            return new BarsModel(menu, context);
        }
    }

    public class BarsModel
    {
        private readonly List<CommandBarModel> _Bars;
        public BarsModel(params CommandBarModel[] bars) { _Bars = bars.ToList(); }
        public int Count { get { return _Bars.Count; } }
        public IEnumerator GetEnumerator() { return _Bars.Select(b => b.Self).ToList().GetEnumerator(); }

        public CommandBar Item(object index)
        {
            var bar = _Bars.FirstOrDefault(b => b.Name == Convert.ToString(index));
            if (bar == null) throw new ArgumentException("No such command bar: " + index);
            return bar.Self;
        }
    }

    public class ControlsModel
    {
        private readonly CommandBarModel _Bar;
        public ControlsModel(CommandBarModel bar) { _Bar = bar; }
        public int Count { get { return _Bar.Items.Count; } }

        public CommandBarControl Item(object index)
        {
            var control = index is string ? _Bar.Items.FirstOrDefault(c => c.Caption == (string)index) : _Bar.Items[Convert.ToInt32(index) - 1];
            if (control == null) throw new ArgumentException("No such control: " + index);
            return control.Self;
        }
    }

    /// <summary>A button, or a popup when it has a bar of its own.</summary>
    public class ControlModel
    {
        private readonly CommandBarModel _Bar;
        public ControlModel(string caption, CommandBarModel bar)
        {
            Caption = caption;
            _Bar = bar;
            Self = StandIn.Of<CommandBarControl>(this);
        }
        public CommandBarControl Self { get; }
        public string Caption { get; }
        public CommandBar CommandBar { get { return _Bar.Self; } }
        public CommandBarControls Controls { get { return _Bar.Controls; } }
        public stdole.StdPicture Picture { get; set; }
    }
}
