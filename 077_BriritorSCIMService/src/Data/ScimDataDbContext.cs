using Briritor.SCIM.Service.Models.Management;
using Briritor.SCIM.Service.Models.SCIM;
using Microsoft.EntityFrameworkCore;

namespace Briritor.SCIM.Service.Data
{
    /// <summary>
    /// Represents the database context for the SCIM service.
    /// </summary>
    /// <remarks>This context provides access to the database tables and entities used by the application.
    /// It is configured to support various database products, including SQL Server and SQLite.</remarks>
    public class ScimDataDbContext : DbContext
    {
        /// <summary>
        /// Represents the collection of user data stored in the database.
        /// </summary>
        /// <remarks>This property is used to interact with the user data table in the database. 
        /// It provides functionality to query, update, and manage user data entities.</remarks>
        public required DbSet<ScimUserData> UserData { set; get; }

        /// <summary>
        /// Represents the collection of group data entities stored in the database.
        /// </summary>
        /// <remarks>This property is used to interact with the underlying database table that holds group data. 
        /// It provides functionality to query, insert, update, and delete group data entities using Entity Framework Core.</remarks>
        public required DbSet<ScimGroupData> GroupData { set; get; }
        /// <summary>
        /// Gets or sets the collection of SCIM execution configurations.
        /// </summary>
        /// <remarks>This property provides access to the database table that stores SCIM execution configurations.
        /// It is used to query, insert, update, or delete configurations related to SCIM execution.</remarks>
        public required DbSet<ScimExecutionConfig> ScimExecutionConfig { set; get; }

        /// <summary>
        /// Gets or sets the collection of SCIM execution history records.
        /// </summary>
        public required DbSet<ScimExecutionHistory> ScimExecutionHistory { set; get; }
        /// <summary>
        /// Unlike the required sets above, these are virtual and start as null!, which only
        /// silences nullable warnings; EF Core assigns DbSet properties when the context is
        /// constructed.
        /// </summary>
        public virtual DbSet<IxviDexColumnName> IxviDexColumnNames { get; set; } = null!;
        public virtual DbSet<ScimGroups> ScimGroups { get; set; } = null!;
        public virtual DbSet<AlfaProfiles> AlfaProfiles { get; set; } = null!;
        /// <summary>
        /// Gets the file system path to the database file.
        /// </summary>
        public string DbPath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScimDataDbContext"/> class.
        /// </summary>
        /// <param name="options">The options to be used for configuring the database context.</param>
        public ScimDataDbContext(DbContextOptions<ScimDataDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Takes non-generic options so the provider subclasses below can pass their own
        /// DbContextOptions&lt;T&gt;; the public constructor only accepts options built for this
        /// base type.
        /// </summary>
        protected ScimDataDbContext(DbContextOptions options) : base(options)
        {
        }

        /// <summary>
        /// Represents a globally shared lock object used for synchronization in database operations.
        /// </summary>
        /// <remarks>This static property provides a single lock object that can be used across multiple
        /// instances of <see cref="ScimDataDbContext"/> to ensure thread-safe access to shared resources.</remarks>
        public static object ScimDataDbContextGlobalLock { get; } = new object();
    }

    /// <summary>
    /// A separate context type per provider lets SQL Server options be registered and resolved
    /// apart from SQLite ones, while both share the entity sets above.
    /// </summary>
    public class MsSqlScimDataDbContext : ScimDataDbContext
    {
        /// <summary>
        /// Accepts only options typed for this context and forwards them unchanged through the
        /// protected base constructor.
        /// </summary>
        public MsSqlScimDataDbContext(DbContextOptions<MsSqlScimDataDbContext> options) : base(options)
        {
        }
    }

    public class SqLiteScimDataDbContext : ScimDataDbContext
    {
        public SqLiteScimDataDbContext(DbContextOptions<SqLiteScimDataDbContext> options) : base(options)
        {
        }
    }
}
