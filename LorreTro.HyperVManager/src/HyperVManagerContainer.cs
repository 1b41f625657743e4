/*
 * Entity Framework context that gives access to task log rows through TaskLogSet.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
// ReSharper disable once CheckNamespace

namespace LorreTro.HyperVManager {
    public class HyperVManagerContainer : DbContext {
        public HyperVManagerContainer()
            : base("name=HyperVManagerContainer") {
            // Disabling lazy loading and proxies makes loaded entities plain objects, so related
            // data is never fetched implicitly.
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        public HyperVManagerContainer(string nameOrConnectionString)
            : base(nameOrConnectionString) {
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        /// <summary>
        /// Throwing here blocks Code First model building, so the context works only when its
        /// connection string supplies the model metadata.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<TaskLogSet> TaskLogSet { get; set; }
    }
}
