/*
 * Two counters work together. The semaphore limits how many connections are handed out at once,
 * and _openCount, guarded by a lock on the idle stack, counts connections created and not yet
 * disposed. GetConnectionAsync reuses the most recently released idle connection before opening a
 * new one. Each successful call needs a matching ReleaseConnection to return its semaphore slot,
 * and the release is also where stale idle connections are pruned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Database
{
    /// <summary>
    /// Hands out open connections, at most <c>maxSize</c> at a time; a released connection is handed out again,
    /// and one left idle longer than the idle time is closed while more than <c>minSize</c> stay open.
    /// </summary>
    public class DbConnectionPool : IDisposable
    {
        private readonly Func<IDbConnection> _createConnection;
        private readonly int _minSize;
        private readonly TimeSpan _idleTime;
        private readonly SemaphoreSlim _available;
        /// <summary>
        /// A stack, so the newest idle connection is reused first and older ones age toward the
        /// idle limit.
        /// </summary>
        private readonly Stack<IdleConnection> _idle = new Stack<IdleConnection>();
        private int _openCount;
        private bool _isDisposed;

        public string Name { get; }

        public DbConnectionPool(Func<IDbConnection> createConnection, int minSize, int maxSize, TimeSpan idleTime, string name)
        {
            _createConnection = createConnection;
            _minSize = minSize;
            _idleTime = idleTime;
            _available = new SemaphoreSlim(maxSize, maxSize);
            Name = name;
        }

        public async Task<IDbConnection> GetConnectionAsync(CancellationToken cancellationToken)
        {
            // Waits for a free slot before taking the lock. Cancellation while waiting throws
            // without taking a slot.
            await _available.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                lock (_idle)
                {
                    if (_isDisposed)
                        throw new ObjectDisposedException(Name);
                    if (_idle.Count > 0)
                        return _idle.Pop().Connection;
                    // The connection is counted inside the lock but opened outside it, so a slow
                    // open does not hold up other callers.
                    _openCount++;
                }
                IDbConnection connection = null;
                try
                {
                    connection = _createConnection();
                    connection.Open();
                    return connection;
                }
                catch
                {
                    // A failed create or open undoes the count, and the outer catch then gives the
                    // slot back.
                    connection?.Dispose();
                    lock (_idle)
                        _openCount--;
                    throw;
                }
            }
            catch
            {
                _available.Release();
                throw;
            }
        }

        public void ReleaseConnection(IDbConnection connection)
        {
            var toClose = new List<IDbConnection>();
            lock (_idle)
            {
                // A connection that is no longer open, or one returned after Dispose, is closed
                // rather than kept.
                if (_isDisposed || connection.State != ConnectionState.Open)
                {
                    _openCount--;
                    toClose.Add(connection);
                }
                else
                {
                    var now = DateTime.UtcNow;
                    var kept = new List<IdleConnection>();
                    while (_idle.Count > 0)
                    {
                        var idle = _idle.Pop();
                        // For example, with minSize 1 and three connections open, two of them idle
                        // past the limit: the first stale pop closes one (3 to 2), the second
                        // closes another (2 to 1), and the released connection becomes the only
                        // idle one.
                        if (now - idle.ReleasedUtc > _idleTime && _openCount > _minSize)
                        {
                            _openCount--;
                            toClose.Add(idle.Connection);
                        }
                        else
                        {
                            kept.Add(idle);
                        }
                    }
                    // Kept connections are pushed back in reverse so they regain their order.
                    for (var i = kept.Count - 1; i >= 0; i--)
                        _idle.Push(kept[i]);
                    _idle.Push(new IdleConnection(connection, now));
                }
            }
            // The slot is freed and connections are closed only after the lock has been left.
            _available.Release();
            toClose.ForEach(c => c.Dispose());
        }

        public void Dispose()
        {
            lock (_idle)
            {
                // Only idle connections are closed here. Connections still handed out are closed
                // when they are released, because _isDisposed is now set.
                _isDisposed = true;
                while (_idle.Count > 0)
                {
                    _openCount--;
                    _idle.Pop().Connection.Dispose();
                }
            }
        }

        private class IdleConnection
        {
            public IDbConnection Connection { get; }
            public DateTime ReleasedUtc { get; }

            public IdleConnection(IDbConnection connection, DateTime releasedUtc)
            {
                Connection = connection;
                ReleasedUtc = releasedUtc;
            }
        }
    }
}
