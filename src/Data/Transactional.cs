/*
 * A DbContextTransaction is wrapped, and Commit, Rollback and Dispose are forwarded to it. The
 * internal constructor lets only this assembly create instances.
 */
using System;
using System.Data.Entity;

namespace LorneTro.Data
{
    public class Transactional : IDisposable
    {
        // 一旦有对象生成，事务已经开始了。
        internal Transactional(DbContextTransaction transaction)
        {
            this.transaction = transaction;
        }

        private readonly DbContextTransaction transaction;

        // 向数据库提交更改。
        public void Commit()
        {
            this.transaction.Commit();
        }

        // 回滚，也就是说，取消数据库存取的所有更改。
        public void Rollback()
        {
            this.transaction.Rollback();
        }

        // 释放资源。
        public void Dispose()
        {
            // Disposing without committing leaves the transaction uncommitted, and EF rolls it
            // back.
            this.transaction.Dispose();
        }
    }
}
