/*
 * Integration tests that run SqlCeRepository against real storage in a temporary folder created
 * for each test. The constructor creates the folder and registers it as the AppDomain
 * "DataDirectory" value. Dispose clears that value and deletes the folder. Because xUnit builds a
 * fresh instance for every test, each test starts with no stored products. Each test writes
 * through one repository and reads back through a new SqlCeRepository, so the assertions see what
 * was saved rather than objects the first instance still holds.
 */
using System;
using System.IO;
using System.Linq;
using Jalvalix.Licensing.Domain;
using Jalvalix.Licensing.Repository;
using Xunit;

namespace Jalvalix.Licensing.Tests
{
    public class SqlCeRepositoryTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, which makes the folder name unique
        /// per test instance.
        /// </summary>
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "licensing-" + Guid.NewGuid().ToString("N"));

        public SqlCeRepositoryTests()
        {
            Directory.CreateDirectory(_dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", _dataDirectory);
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            // Passing true also removes any files the repository left inside the folder.
            Directory.Delete(_dataDirectory, true);
        }

        private static Product NewProduct(string name)
        {
            return new Product { Name = name, CreationDate = DateTime.Now, ModifiedDate = DateTime.Now, ApplicationSecret = "c2VjcmV0", WeakPublicKey = "a2V5" };
        }

        [Fact]
        public void ProductIsSavedWithItsEditionsVersionsAndLicences()
        {
            var repository = new SqlCeRepository();
            Product product = NewProduct("TestProduct");
            var edition = new LicensableEdition { Name = "Pro", CreationDate = DateTime.Now, ModifiedDate = DateTime.Now };
            // With Minor null, the version reads back as "2.x", as the last assertion checks.
            var version = new LicensableVersion { Major = 2, Minor = null, CreationDate = DateTime.Now, ModifiedDate = DateTime.Now };
            var license = new IssuedLicense { Name = "Ann", Serial = Guid.NewGuid().ToString(), ValidUntil = new DateTime(2030, 1, 31), LicenseString = "[Product=...]", CreationDate = DateTime.Now, ModifiedDate = DateTime.Now };
            product.AddLicensableEdition(edition);
            product.AddLicensableVersion(version);
            repository.Add(product);
            repository.SaveChanges();
            // The license is attached only after the product was first saved, so the second
            // SaveChanges has to add it alongside rows that already exist.
            edition.AddIssuedLicense(license);
            version.AddIssuedLicense(license);
            product.AddIssuedLicense(license);
            // Adding the same license to the product twice still leaves exactly one, which the
            // Single call below requires.
            product.AddIssuedLicense(license);
            repository.SaveChanges();

            // A second repository loads from storage, and Single fails if the product was stored
            // more than once.
            Product read = new SqlCeRepository().Find<Product>(p => !p.Deleted).Single();
            Assert.Equal("TestProduct", read.Name);
            Assert.Equal("a2V5", read.WeakPublicKey);
            IssuedLicense readLicense = read.IssuedLicenses.Single();
            Assert.Equal(license.Serial, readLicense.Serial);
            Assert.Equal(new DateTime(2030, 1, 31), readLicense.ValidUntil);
            // Assert.Same checks that the loaded license points at the very edition and version
            // objects held in the product's collections, not at separate copies.
            Assert.Same(read.LicensableEditions.Single(), readLicense.LicensedEdition);
            Assert.Same(read.LicensableVersions.Single(), readLicense.LicensedVersion);
            Assert.Equal("Pro", readLicense.LicensedEdition.Name);
            Assert.Equal("2.x", readLicense.LicensedVersion.VersionString);
        }

        [Fact]
        public void DeletedProductIsKeptButNotFound()
        {
            var repository = new SqlCeRepository();
            repository.Add(NewProduct("Kept"));
            Product deleted = NewProduct("Deleted");
            repository.Add(deleted);
            repository.SaveChanges();
            // The change is made on the already saved object and is picked up by SaveChanges
            // without another Add.
            deleted.Deleted = true;
            repository.SaveChanges();

            var next = new SqlCeRepository();
            Assert.Equal(new[] { "Kept" }, next.Find<Product>(p => !p.Deleted).Select(p => p.Name).ToArray());
            // Find applies only the given predicate, so the product marked Deleted is still stored
            // and counted.
            Assert.Equal(2, next.Find<Product>(p => true).Count());
        }

        [Fact]
        public void NewProductIsTrackedOnlyAfterAddAndSavingIsAnnounced()
        {
            var repository = new SqlCeRepository();
            int saved = 0;
            repository.Saved += (sender, e) => saved++;
            Product product = NewProduct("New");

            Assert.False(repository.IsTracking(product));
            // SaveChanges raises Saved even when nothing was added, and the product that was never
            // added is not written.
            repository.SaveChanges();
            Assert.Equal(1, saved);
            Assert.Empty(new SqlCeRepository().Find<Product>(p => true));

            repository.Add(product);
            Assert.True(repository.IsTracking(product));
            // After Add, the product appears in the local observable set before any save.
            Assert.Contains(product, repository.GetLocalObservable<Product>());
            repository.SaveChanges();
            Assert.Equal(2, saved);
            var next = new SqlCeRepository();
            // Products loaded through Find on a new repository are tracked as well.
            Assert.True(next.IsTracking(next.Find<Product>(p => true).Single()));
        }
    }
}
