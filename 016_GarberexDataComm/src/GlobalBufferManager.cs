/*
 * Carves one byte array into fixed-size slices and hands them to SocketAsyncEventArgs, so many
 * socket operations share a single allocation. SetBuffer reuses freed offsets first and otherwise
 * advances a bump index, while FreeBuffer returns a slice's offset for reuse.
 */
namespace Garberex.DataComm
{
    using System.Collections.Generic;
    using System.Net.Sockets;

    internal class GlobalBufferManager
    {
        public GlobalBufferManager(int totalBytes, int bufferSize)
        {
            this._bufferLength = totalBytes;
            this._currentIndex = 0;
            this._bufferSize = bufferSize;
            this._freeIndexPool = new Stack<int>();
            this._buffer = new byte[this._bufferLength];
        }

        public void FreeBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                this._freeIndexPool.Push(args.Offset);
                args.SetBuffer(null, 0, 0);
            }
        }

        public bool SetBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                // Freed offsets are handed out again in last-in, first-out order.
                if (this._freeIndexPool.Count > 0)
                {
                    args.SetBuffer(this._buffer, this._freeIndexPool.Pop(), this._bufferSize);
                    return true;
                }
                // Fails once no whole slice fits after _currentIndex: with 1024 total bytes and
                // 256-byte slices, offsets 0, 256, 512 and 768 are handed out, then 768 < 1024
                // returns false.
                if ((this._bufferLength - this._bufferSize) < this._currentIndex)
                {
                    return false;
                }
                args.SetBuffer(this._buffer, this._currentIndex, this._bufferSize);
                this._currentIndex += this._bufferSize;
            }
            return true;
        }

        private int _bufferLength;
        private byte[] _buffer;
        private Stack<int> _freeIndexPool;
        private int _currentIndex;
        private int _bufferSize;
    }
}
