/*
 * Stores products with their editions, versions and issued licences in a SQL Server Compact file,
 * reading the whole graph once and writing it back in one transaction. Load fills _products and
 * _ids, the map from each entity object to its row id, which Find filters and SaveChanges uses to
 * choose between UPDATE and INSERT. SaveChanges walks each product in _products and writes the
 * product, then its editions and versions, then its licences, so licence rows can point at edition
 * and version ids already given out. Entities are matched by object reference, so the same objects
 * must be kept between calls to be updated rather than inserted again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Jalvalix.Licensing.Domain;

namespace Jalvalix.Licensing.Repository
{
    /// <summary>
    /// Keeps the products in the SQL Server Compact database |DataDirectory|\Licensing.sdf, which
    /// it creates with its tables on first use. Deleting is the Deleted flag: rows stay.
    /// </summary>
    public sealed class SqlCeRepository : ILicensingRepository
    {
        /// <summary>
        /// Run once each, in this order, when the database file is new. Ids are GUID text, so
        /// NVARCHAR(36) fits Guid.ToString(); ProductId, EditionId and VersionId hold such ids but
        /// carry no foreign key constraint.
        /// </summary>
        private static readonly string[] CreateTables =
        {
            "CREATE TABLE Product (Id NVARCHAR(36) NOT NULL PRIMARY KEY, Name NVARCHAR(200), Deleted BIT NOT NULL, CreationDate DATETIME NOT NULL, ModifiedDate DATETIME NOT NULL, StrongAlgorithm BIT NOT NULL, ApplicationSecret NVARCHAR(100), StrongPrivateKey NTEXT, StrongPublicKey NTEXT, WeakPrivateKey NTEXT, WeakPublicKey NTEXT)",
            "CREATE TABLE LicensableEdition (Id NVARCHAR(36) NOT NULL PRIMARY KEY, ProductId NVARCHAR(36) NOT NULL, Name NVARCHAR(200), CreationDate DATETIME NOT NULL, ModifiedDate DATETIME NOT NULL)",
            "CREATE TABLE LicensableVersion (Id NVARCHAR(36) NOT NULL PRIMARY KEY, ProductId NVARCHAR(36) NOT NULL, Major INT, Minor INT, CreationDate DATETIME NOT NULL, ModifiedDate DATETIME NOT NULL)",
            "CREATE TABLE IssuedLicense (Id NVARCHAR(36) NOT NULL PRIMARY KEY, ProductId NVARCHAR(36) NOT NULL, EditionId NVARCHAR(36), VersionId NVARCHAR(36), Name NVARCHAR(200), Email NVARCHAR(200), Company NVARCHAR(200), Serial NVARCHAR(36), ValidUntil DATETIME, LicenseString NTEXT, LicenseKey NTEXT, Deleted BIT NOT NULL, CreationDate DATETIME NOT NULL, ModifiedDate DATETIME NOT NULL)"
        };

        private readonly string _connectionString;
        // Every entity read or stored, with its row id; products are the roots that SaveChanges walks.
        private readonly Dictionary<object, string> _ids = new Dictionary<object, string>();
        /// <summary>
        /// Holds loaded products and those passed to Add; a product not in this list is never
        /// written, and neither are its editions, versions or licences.
        /// </summary>
        private readonly List<Product> _products = new List<Product>();
        /// <summary>
        /// One ObservableCollection&lt;T&gt; per T, held as object because the element type differs
        /// from entry to entry.
        /// </summary>
        private readonly Dictionary<Type, object> _localCollections = new Dictionary<Type, object>();
        /// <summary>
        /// Set before the queries run, so Load reads the database at most once per instance.
        /// </summary>
        private bool _loaded;

        public event EventHandler Saved;

        public SqlCeRepository()
        {
            // |DataDirectory| is the AppDomain's DataDirectory, else the application's folder.
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.Combine(dataDirectory, "Licensing.sdf");
            _connectionString = "Data Source=" + path;
            // An existing file is taken as already holding the four tables; only a new file gets
            // CreateTables.
            if (File.Exists(path)) return;

            using (SqlCeEngine engine = new SqlCeEngine(_connectionString))
            {
                engine.CreateDatabase();
            }
            using (SqlCeConnection connection = Open())
            {
                foreach (string createTable in CreateTables)
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = createTable;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public IEnumerable<T> Find<T>(Func<T, bool> predicate) where T : class
        {
            Load();
            // Only entities that Load read or SaveChanges stored are in _ids, so a product passed
            // to Add is not found until it has been saved; ToList takes a snapshot that later
            // saves do not change.
            return _ids.Keys.OfType<T>().Where(predicate).ToList();
        }

        public ObservableCollection<T> GetLocalObservable<T>() where T : class
        {
            object collection;
            // The collection is made on the first call for T and the same instance is returned
            // afterwards, so views bound to it see later Add calls.
            if (!_localCollections.TryGetValue(typeof(T), out collection))
            {
                collection = new ObservableCollection<T>();
                _localCollections.Add(typeof(T), collection);
            }
            return (ObservableCollection<T>)collection;
        }

        public void Add<T>(T entity) where T : class
        {
            Product product = entity as Product;
            // Only products are roots: an edition, version or licence given here shows in its
            // collection but is written only if a tracked product lists it. Contains keeps each
            // product in the list once.
            if (product != null && !_products.Contains(product)) _products.Add(product);
            GetLocalObservable<T>().Add(entity);
        }

        public bool IsTracking(object entity)
        {
            // A product added but not yet saved has no id, so _products is checked as well.
            return _ids.ContainsKey(entity) || _products.Contains(entity);
        }

        public void SaveChanges()
        {
            Load();
            // Save writes new ids into this copy; _ids gets them only after Commit, so if any
            // statement throws, _ids keeps its earlier ids and the next save inserts the new
            // entities again.
            Dictionary<object, string> ids = new Dictionary<object, string>(_ids);
            using (SqlCeConnection connection = Open())
            using (IDbTransaction transaction = connection.BeginTransaction())
            {
                foreach (Product product in _products)
                {
                    // The product row is written first so its id can be the ProductId of every
                    // child row.
                    string productId = Save(connection, transaction, ids, "Product", product, new Dictionary<string, object>
                    {
                        { "Name", product.Name }, { "Deleted", product.Deleted }, { "CreationDate", product.CreationDate },
                        { "ModifiedDate", product.ModifiedDate }, { "StrongAlgorithm", product.StrongAlgorithm },
                        { "ApplicationSecret", product.ApplicationSecret }, { "StrongPrivateKey", product.StrongPrivateKey },
                        { "StrongPublicKey", product.StrongPublicKey }, { "WeakPrivateKey", product.WeakPrivateKey },
                        { "WeakPublicKey", product.WeakPublicKey }
                    });
                    foreach (LicensableEdition edition in product.LicensableEditions)
                    {
                        Save(connection, transaction, ids, "LicensableEdition", edition, new Dictionary<string, object>
                        {
                            { "ProductId", productId }, { "Name", edition.Name },
                            { "CreationDate", edition.CreationDate }, { "ModifiedDate", edition.ModifiedDate }
                        });
                    }
                    foreach (LicensableVersion version in product.LicensableVersions)
                    {
                        Save(connection, transaction, ids, "LicensableVersion", version, new Dictionary<string, object>
                        {
                            { "ProductId", productId }, { "Major", version.Major }, { "Minor", version.Minor },
                            { "CreationDate", version.CreationDate }, { "ModifiedDate", version.ModifiedDate }
                        });
                    }
                    // Licences come after this product's editions and versions, so IdOf finds ids
                    // for them even when they are new in this save; an edition or version with no
                    // id gives a null EditionId or VersionId.
                    foreach (IssuedLicense license in product.IssuedLicenses)
                    {
                        Save(connection, transaction, ids, "IssuedLicense", license, new Dictionary<string, object>
                        {
                            { "ProductId", productId }, { "EditionId", IdOf(ids, license.LicensedEdition) },
                            { "VersionId", IdOf(ids, license.LicensedVersion) }, { "Name", license.Name },
                            { "Email", license.Email }, { "Company", license.Company }, { "Serial", license.Serial },
                            { "ValidUntil", license.ValidUntil }, { "LicenseString", license.LicenseString },
                            { "LicenseKey", license.LicenseKey }, { "Deleted", license.Deleted },
                            { "CreationDate", license.CreationDate }, { "ModifiedDate", license.ModifiedDate }
                        });
                    }
                }
                transaction.Commit();
            }
            foreach (KeyValuePair<object, string> id in ids) _ids[id.Key] = id.Value;

            EventHandler saved = Saved;
            // The handler list is copied first, so a handler removed between the check and the
            // call cannot make it null.
            if (saved != null) saved(this, EventArgs.Empty);
        }

        private SqlCeConnection Open()
        {
            SqlCeConnection connection = new SqlCeConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static string IdOf(Dictionary<object, string> ids, object entity)
        {
            string id;
            // A null reference, or an entity never stored, gives null, which AddParameter turns
            // into SQL NULL.
            return entity != null && ids.TryGetValue(entity, out id) ? id : null;
        }

        /// <summary>
        /// Inserts the entity's row, or updates it when the entity has one; returns its id.
        /// </summary>
        private static string Save(SqlCeConnection connection, IDbTransaction transaction, Dictionary<object, string> ids, string table, object entity, Dictionary<string, object> values)
        {
            string id;
            // An entity with an id in the map is updated; any other gets a new GUID and is
            // inserted.
            bool exists = ids.TryGetValue(entity, out id);
            if (!exists) id = Guid.NewGuid().ToString();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Column and parameter names both come from the keys of values, so they line up.
                // For a new edition: INSERT INTO LicensableEdition (Id, ProductId, Name,
                // CreationDate, ModifiedDate) VALUES (@Id, @ProductId, @Name, @CreationDate,
                // @ModifiedDate). An update sets every listed column, so unchanged values are
                // written again.
                command.CommandText = exists
                    ? "UPDATE " + table + " SET " + string.Join(", ", values.Keys.Select(name => name + " = @" + name)) + " WHERE Id = @Id"
                    : "INSERT INTO " + table + " (Id, " + string.Join(", ", values.Keys) + ") VALUES (@Id, " + string.Join(", ", values.Keys.Select(name => "@" + name)) + ")";
                AddParameter(command, "Id", id);
                foreach (KeyValuePair<string, object> value in values) AddParameter(command, value.Key, value.Value);
                command.ExecuteNonQuery();
            }
            // Recording the id here lets the licences of the same product, saved later in this
            // pass, refer to it.
            ids[entity] = id;
            return id;
        }

        private static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            // A null property, such as the Minor of version 1.x, is sent as DBNull.Value and
            // stored as NULL; Load turns it back into null.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Reads the whole graph once: products, then their editions, versions and licences.
        /// </summary>
        private void Load()
        {
            if (_loaded) return;
            _loaded = true;
            // Maps row id to the object made for it; later queries look up their parent rows here,
            // so products must be read before the others, and editions and versions before
            // licences.
            Dictionary<string, object> byId = new Dictionary<string, object>();
            using (SqlCeConnection connection = Open())
            {
                Read(connection, "SELECT Id, Name, Deleted, CreationDate, ModifiedDate, StrongAlgorithm, ApplicationSecret, StrongPrivateKey, StrongPublicKey, WeakPrivateKey, WeakPublicKey FROM Product", row =>
                {
                    Product product = new Product
                    {
                        Name = row["Name"] as string, Deleted = Convert.ToBoolean(row["Deleted"]),
                        CreationDate = Convert.ToDateTime(row["CreationDate"]), ModifiedDate = Convert.ToDateTime(row["ModifiedDate"]),
                        StrongAlgorithm = Convert.ToBoolean(row["StrongAlgorithm"]), ApplicationSecret = row["ApplicationSecret"] as string,
                        StrongPrivateKey = row["StrongPrivateKey"] as string, StrongPublicKey = row["StrongPublicKey"] as string,
                        WeakPrivateKey = row["WeakPrivateKey"] as string, WeakPublicKey = row["WeakPublicKey"] as string
                    };
                    _products.Add(product);
                    return product;
                }, byId);
                // Each edition's ProductId must name a product row already read, or the byId
                // lookup throws KeyNotFoundException; the version and licence queries below depend
                // on this the same way.
                Read(connection, "SELECT Id, ProductId, Name, CreationDate, ModifiedDate FROM LicensableEdition", row =>
                {
                    LicensableEdition edition = new LicensableEdition
                    {
                        Name = row["Name"] as string,
                        CreationDate = Convert.ToDateTime(row["CreationDate"]), ModifiedDate = Convert.ToDateTime(row["ModifiedDate"])
                    };
                    ((Product)byId[(string)row["ProductId"]]).AddLicensableEdition(edition);
                    return edition;
                }, byId);
                Read(connection, "SELECT Id, ProductId, Major, Minor, CreationDate, ModifiedDate FROM LicensableVersion", row =>
                {
                    // Major and Minor keep NULL as null, which VersionString shows as x.
                    LicensableVersion version = new LicensableVersion
                    {
                        Major = row["Major"] is DBNull ? (int?)null : Convert.ToInt32(row["Major"]),
                        Minor = row["Minor"] is DBNull ? (int?)null : Convert.ToInt32(row["Minor"]),
                        CreationDate = Convert.ToDateTime(row["CreationDate"]), ModifiedDate = Convert.ToDateTime(row["ModifiedDate"])
                    };
                    ((Product)byId[(string)row["ProductId"]]).AddLicensableVersion(version);
                    return version;
                }, byId);
                Read(connection, "SELECT Id, ProductId, EditionId, VersionId, Name, Email, Company, Serial, ValidUntil, LicenseString, LicenseKey, Deleted, CreationDate, ModifiedDate FROM IssuedLicense", row =>
                {
                    IssuedLicense license = new IssuedLicense
                    {
                        Name = row["Name"] as string, Email = row["Email"] as string, Company = row["Company"] as string,
                        Serial = row["Serial"] as string, ValidUntil = row["ValidUntil"] is DBNull ? (DateTime?)null : Convert.ToDateTime(row["ValidUntil"]),
                        LicenseString = row["LicenseString"] as string, LicenseKey = row["LicenseKey"] as string,
                        Deleted = Convert.ToBoolean(row["Deleted"]),
                        CreationDate = Convert.ToDateTime(row["CreationDate"]), ModifiedDate = Convert.ToDateTime(row["ModifiedDate"])
                    };
                    object edition, version;
                    // An EditionId or VersionId that is NULL, or names no row read, leaves that
                    // link unset rather than failing.
                    if (row["EditionId"] is string && byId.TryGetValue((string)row["EditionId"], out edition)) ((LicensableEdition)edition).AddIssuedLicense(license);
                    if (row["VersionId"] is string && byId.TryGetValue((string)row["VersionId"], out version)) ((LicensableVersion)version).AddIssuedLicense(license);
                    ((Product)byId[(string)row["ProductId"]]).AddIssuedLicense(license);
                    return license;
                }, byId);
            }
            // Turns the id map round into _ids, entity to id, which SaveChanges uses to update
            // instead of insert.
            foreach (KeyValuePair<string, object> entity in byId) _ids[entity.Value] = entity.Key;
        }

        private static void Read(SqlCeConnection connection, string query, Func<IDataRecord, object> create, Dictionary<string, object> byId)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                // Every row's Id goes into byId with the object create made for it; Add throws on
                // a repeated id, which the primary key rules out within one table.
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) byId.Add((string)reader["Id"], create(reader));
                }
            }
        }
    }
}
