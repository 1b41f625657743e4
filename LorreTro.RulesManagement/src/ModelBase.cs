using System;
using System.Data.Linq;
using System.Data.Common;
using LorreTro.CommonHelpers;

namespace LorreTro.RulesManagement
{
    /// <summary>
    /// Base for models that share one LINQ to SQL DataContext. Subclasses supply the lock that
    /// serializes SubmitChanges. Models take a query's first row client-side (AsEnumerable), as
    /// LINQ to SQL writes First as SELECT TOP (1), which SQLite does not know.
    /// </summary>
    public abstract class ModelBase : IDisposable
    {
        protected DbConnection connection;
        protected DataContext ctx;
        protected bool UseExternalContext;

        private bool disposed = false;

        /// <summary>
        /// Opens its own connection from DatabaseConfigurator settings. This instance owns both the
        /// connection and the context and disposes them.
        /// </summary>
        public ModelBase()
        {
            DbProviderFactory df = DbProviderFactories.GetFactory(DatabaseConfigurator.ProviderName);
            connection = df.CreateConnection();
            connection.ConnectionString = DatabaseConfigurator.ConnectionString;
            connection.Open();
            ctx = new DataContext(connection);
        }

        /// <summary>
        /// Borrows a caller's context. Dispose only drops the reference and leaves closing the
        /// context to its owner.
        /// </summary>
        public ModelBase(DataContext context)
        {
            ctx = context;
            UseExternalContext = true;
        }

        public void SubmitChanges()
        {
            // The lock object comes from the subclass, so all models that return the same object
            // submit one at a time.
            lock (GetSubmitSyncObject())
            {
                try
                {
                    ctx.SubmitChanges();
                }
                catch (ChangeConflictException)
                {
                    // On a concurrency conflict, KeepChanges keeps this context's edits over the
                    // refreshed database values and retries once. A second conflict propagates to
                    // the caller.
                    ctx.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    ctx.SubmitChanges();
                }
            }
        }

        protected abstract object GetSubmitSyncObject();

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {

                    if (ctx != null)
                    {
                        // A context passed in through the constructor belongs to the caller and
                        // must not be disposed here.
                        if (!UseExternalContext)
                            ctx.Dispose();

                        ctx = null;
                    }

                    if (connection != null)
                    {
                        if (!UseExternalContext)
                            connection.Dispose();

                        connection = null;
                    }
                }

                disposed = true;
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// The finalizer passes false, so the context and connection are left to their own
        /// finalizers.
        /// </summary>
        ~ModelBase()
        {
            Dispose(false);
        }
        #endregion
    }
}
