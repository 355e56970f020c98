/*
 * Hands out fixed-size slices of one shared byte array to socket async arguments, reusing released
 * slices before new ones, with both calls serialized by one lock.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Garberex.DataComm
{
    internal class GlobalBufferManager
    {
        private int _bufferLength;
        private byte[] _buffer;
        private Stack<int> _freeIndexPool;
        /// <summary>
        /// Offset of the next slice that has never been issued; it only grows.
        /// </summary>
        private int _currentIndex;
        private int _bufferSize;

        public GlobalBufferManager(int totalBytes, int bufferSize)
        {
            _bufferLength = totalBytes;
            _currentIndex = 0;
            _bufferSize = bufferSize;
            _freeIndexPool = new Stack<int>();
            _buffer = new byte[_bufferLength];
        }

        public bool SetBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                if (_freeIndexPool.Count > 0)
                    args.SetBuffer(_buffer, _freeIndexPool.Pop(), _bufferSize);
                else
                {
                    // Fails once no full slice fits: with 1024 total bytes and 256 per slice,
                    // offsets 0 to 768 succeed, then 1024 returns false.
                    if ((_bufferLength - _bufferSize) < _currentIndex)
                        return false;
                    args.SetBuffer(_buffer, _currentIndex, _bufferSize);
                    _currentIndex += _bufferSize;
                }
                return true;
            }
        }

        public void FreeBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                // The args must hold a slice from this manager, because their offset is reused as
                // is.
                _freeIndexPool.Push(args.Offset);
                args.SetBuffer(null, 0, 0);
            }
        }
    }
}
