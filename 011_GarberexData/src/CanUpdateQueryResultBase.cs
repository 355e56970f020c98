/*
 * Writes changes held by an updatable query result back to the database. Update marks the result
 * as succeeded, builds a data adapter over the stored engine and command, attaches a command
 * builder to that adapter, and passes it to the derived UpdateValue, disposing the adapter
 * afterwards. Any exception marks the result failed and returns -1 instead of a row count.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    public abstract class CanUpdateQueryResultBase<TValue> : QueryResultBase<TValue>, ICanUpdateQueryResult
    {

        #region Constructors
        internal CanUpdateQueryResultBase()
        {
            _destructor = false;
        }
        #endregion

        protected abstract int UpdateValue(DbDataAdapter dataAdapter);

        public abstract bool IsChanged { get; }

        public int Update()
        {
            return Update(false);
        }

        public int Update(bool continueUpdateOnError)
        {
            ToSuccessed();
            try
            {
                DbDataAdapter adapter = _QueryEngine.CreateDataAdapter(_Command);
                adapter.ContinueUpdateOnError = continueUpdateOnError;
                _QueryEngine.CreateCommandBuilder().DataAdapter = adapter;
                using (adapter)
                {
                    return UpdateValue(adapter);
                }
            }
            catch (DBConcurrencyException)
            {
                // A concurrency conflict records a fixed message in place of the exception itself.
                ToFailded("更新失败，当前数据已被其他用户修改！");
            }
            catch (Exception exp)
            {
                ToFailded(exp);
            }
            return -1;
        }
    }
}
