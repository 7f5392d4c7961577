/*
 * Defines the Entity Framework context and the entity classes for admins, companies, company
 * users, licence types, subscription packs, licences and key-generator rows. Each class maps to a
 * table with exactly its own name, because pluralizing is turned off. CheckAdminExist checks an
 * admin sign-in against the salted string made by StringSequence.HASHPassword. tblLicense.Bytes
 * flattens a licence and its company, type and pack into newline-separated UTF-8 text, the same
 * form that LicenseDecryptLib.LicenseReader splits on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Text;
using EncrtiptionLibrary;

namespace Web_App_Licensing.Models.dbContext
{
    public class LicensingDbEntities : DbContext
    {
        /// <summary>
        /// The connection string is looked up by the name LicensingDbEntities in the application
        /// configuration.
        /// </summary>
        public LicensingDbEntities() : base("name=LicensingDbEntities") { }

        public DbSet<tblAdmin> tblAdmin { get; set; }
        public DbSet<tblCompany> tblCompany { get; set; }
        public DbSet<tblCompanyUser> tblCompanyUser { get; set; }
        public DbSet<tblKeyGenesis> tblKeyGenesis { get; set; }
        public DbSet<tblLicense> tblLicense { get; set; }
        public DbSet<tblLicenseType> tblLicenseType { get; set; }
        public DbSet<tblSubscriptionPack> tblSubscriptionPack { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would expect plural table names such as tblAdmins.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        /// <summary>
        /// Yields exactly one value: -1 when no admin has that email, the admin's ID when the
        /// password matches, and -2 otherwise. Because this is an iterator, the query runs only
        /// when the sequence is enumerated.
        /// </summary>
        public IEnumerable<int?> CheckAdminExist(string Email, string Password)
        {
            tblAdmin admin = tblAdmin.FirstOrDefault(x => x.Email == Email);
            // Hashing with the stored string reuses its salt, so only the right password
            // reproduces the stored value exactly.
            yield return admin == null ? -1 : admin.Password == StringSequence.HASHPassword(Password, admin.Password) ? admin.ID : -2;
        }
    }

    public class tblAdmin
    {
        public int ID { get; set; }
        public string Firstname { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class tblCompany
    {
        /// <summary>
        /// The collections start empty, so licences and users can be added to a new company before
        /// it is saved.
        /// </summary>
        public tblCompany()
        {
            tblLicense = new HashSet<tblLicense>();
            tblCompanyUser = new HashSet<tblCompanyUser>();
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
        public DateTime CreateAt { get; set; }
        public virtual ICollection<tblLicense> tblLicense { get; set; }
        public virtual ICollection<tblCompanyUser> tblCompanyUser { get; set; }
    }

    public class tblCompanyUser
    {
        public int ID { get; set; }
        public int CompanyID { get; set; }
        [ForeignKey("CompanyID")]
        public virtual tblCompany tblCompany { get; set; }
    }

    public class tblKeyGenesis
    {
        public int ID { get; set; }
        public string KeyGenerator { get; set; }
    }

    public class tblLicenseType
    {
        public tblLicenseType()
        {
            tblSubscriptionPack = new HashSet<tblSubscriptionPack>();
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The database fills Hash; EF leaves it out of inserts and updates and reads it back
        /// afterwards.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string Hash { get; set; }
        public virtual ICollection<tblSubscriptionPack> tblSubscriptionPack { get; set; }
    }

    public class tblSubscriptionPack
    {
        public tblSubscriptionPack() { }
        public tblSubscriptionPack(string Name)
        {
            this.Name = Name;
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public int LicenseTypeID { get; set; }
        [ForeignKey("LicenseTypeID")]
        public virtual tblLicenseType tblLicenseType { get; set; }
    }

    public class tblLicense
    {
        public int ID { get; set; }
        public int CompanyID { get; set; }
        public int LicenseTypeID { get; set; }
        public int SubscriptionPackID { get; set; }
        public DateTime SubscriptionDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int NumberUsers { get; set; }
        public int NumberActiveUsers { get; set; }
        public string KeyLicense { get; set; }
        [ForeignKey("CompanyID")]
        public virtual tblCompany tblCompany { get; set; }
        [ForeignKey("LicenseTypeID")]
        public virtual tblLicenseType tblLicenseType { get; set; }
        [ForeignKey("SubscriptionPackID")]
        public virtual tblSubscriptionPack tblSubscriptionPack { get; set; }

        /// <summary>
        /// Reads tblCompany, tblLicenseType and tblSubscriptionPack, so these must be loaded or
        /// lazily loadable, or a NullReferenceException follows. The field order is company name,
        /// company code, type, type name, pack name, subscription date, expiration date, user count
        /// and key. Dates and numbers use the current culture's formatting.
        /// </summary>
        public byte[] Bytes()
        {
            return Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, tblCompany.Name, tblCompany.Code, tblLicenseType.Type, tblLicenseType.Name, tblSubscriptionPack.Name, SubscriptionDate, ExpirationDate, NumberUsers, KeyLicense));
        }
    }
}
