/*
 * Carves one preallocated byte array into equal blocks and attaches them to SocketAsyncEventArgs
 * instances, so many async operations share one allocation. SetBuffer first reuses an offset
 * returned by FreeBuffer, and only then advances a bump pointer into untouched space. FreeBuffer
 * pushes the block's offset back and detaches the array. Both methods lock the instance, because
 * the stack and the pointer are shared by concurrently completing operations.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Garberex.DataComm
{
    /// <summary>
    /// 全局共享的Buffer池
    /// </summary>
    internal class GlobalBufferManager
    {
        private int _bufferLength;
        private byte[] _buffer;
        /// <summary>
        /// Offsets of blocks handed back by FreeBuffer; these are popped before any fresh space is
        /// used.
        /// </summary>
        private Stack<int> _freeIndexPool;
        private int _currentIndex;
        private int _bufferSize;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="totalBytes">buffer池的长度</param>
        /// <param name="bufferSize">可以分配的byte[]大小</param>
        public GlobalBufferManager(int totalBytes, int bufferSize)
        {
            _bufferLength = totalBytes;
            _currentIndex = 0;
            _bufferSize = bufferSize;
            _freeIndexPool = new Stack<int>();
            _buffer = new byte[_bufferLength];
        }

        /// <summary>
        /// 设置从全局Buffer中获取的Buffer
        /// </summary>
        /// <param name="args">SocketAsyncEventArgs参数</param>
        /// <returns>是否设置成功</returns>
        public bool SetBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                //优先判断Buffer池中是否有之前回收过的Buffer块，如果有则挂接到args上
                if (_freeIndexPool.Count > 0)
                {
                    args.SetBuffer(_buffer, _freeIndexPool.Pop(), _bufferSize);
                }
                else
                {
                    //判断Buffer池中是否还有Buffer，如果有则将分配一块做为args的Buffer
                    if ((_bufferLength - _bufferSize) < _currentIndex)
                    {
                        return false;
                    }
                    // A block fits while _currentIndex is at most totalBytes minus bufferSize.
                    // With 1000 and 300, offsets 0, 300 and 600 are handed out and the fourth call
                    // returns false.
                    args.SetBuffer(_buffer, _currentIndex, _bufferSize);
                    _currentIndex += _bufferSize;
                }
                return true;
            }
        }

        /// <summary>
        /// 释放Buffer，接收端使用，服务端成功发送Buffer后，会主动调用SetBuffer(null, 0, 0)也会回收。
        /// </summary>
        /// <param name="args">需要释放的Buffer</param>
        public void FreeBuffer(SocketAsyncEventArgs args)
        {
            lock (this)
            {
                // The offset is read from args, so each successful SetBuffer should be matched by
                // exactly one FreeBuffer.
                _freeIndexPool.Push(args.Offset);
                args.SetBuffer(null, 0, 0);
            }
        }
    }
}
