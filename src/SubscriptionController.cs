/*
 * Lists, shows and creates licenses for companies, and serves partial views the create form uses
 * to pick a license type, a pack and a company. Creating a license reads the key-generator row
 * with ID 1 and first creates the company if no existing one was chosen. It derives the license
 * key from the company code, the subscription date and the type hash. It then writes the license
 * as a text file under ~/Storage/Subscriptions, along with a decrypted copy read back from that
 * file, and saves the advanced generator state before inserting the license row.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Web_App_Licensing.Models.dbContext;
using Web_App_Licensing.Services.JavaScript;
using EncrtiptionLibrary;
using Web_App_Licensing.Services.FileManager;
namespace Web_App_Licensing.Controllers
{
    public class SubscriptionController : Controller
    {
        LicensingDbEntities licensingDbEntities = new LicensingDbEntities();

        public ActionResult Index()
        {
            List<tblLicense> subscriptions = licensingDbEntities.tblLicense.ToList();
            return View(subscriptions);
        }

        public  ActionResult Show(tblLicense licenseModel)
        {
            // Single throws when no license has the posted ID, so an unknown ID ends in an
            // exception rather than an empty view.
            tblLicense subscription = licensingDbEntities.tblLicense.Single(x => x.ID == licenseModel.ID);

            return View(subscription);
        }

        public ActionResult Create()
        {
            List<tblLicenseType> LicenseTypes = licensingDbEntities.tblLicenseType.ToList();
            List<tblCompany> Companies = licensingDbEntities.tblCompany.ToList();

            ViewData["Companies"] = Companies;
            ViewData["LicenseTypes"] = LicenseTypes;
            // An empty tblLicenseType gives the view a non-null selected type before the user
            // picks one.
            ViewData["LicenseTypeSelected"] = new tblLicenseType();
            
            return View();
        }

        [HttpPost]
        public ActionResult Create(IDictionary<string, tblLicense> Licence, int LicenseTypeID)
        {
            // A LicenseTypeID of 0 or less means no type was chosen. Only the entry keyed "0" of
            // the posted Licence dictionary is used, and it must carry a pack ID above 0.
            if (LicenseTypeID > 0)
            {
                tblKeyGenesis keyGen = licensingDbEntities.tblKeyGenesis.Single(x=>x.ID ==1);
                tblLicenseType licenseType = licensingDbEntities.tblLicenseType.Single(x => x.ID == LicenseTypeID);

                tblLicense LicenseEntity = new tblLicense();
                if (Licence["0"] != null && Licence["0"].SubscriptionPackID>0)
                {

                    LicenseEntity.CompanyID = Licence["0"].CompanyID;
                    LicenseEntity.tblCompany = Licence["0"].tblCompany;

                    // A CompanyID of 0 or less means a new company was typed in. CreateCompagny
                    // inserts it and returns its new ID, or 0 if the insert failed.
                    if (LicenseEntity.CompanyID <= 0)
                    {
                        LicenseEntity.CompanyID = CreateCompagny(LicenseEntity.tblCompany);
                    }
                    LicenseEntity.LicenseTypeID = LicenseTypeID;
                    LicenseEntity.SubscriptionPackID = Licence["0"].SubscriptionPackID;

                    LicenseEntity.SubscriptionDate = Licence["0"].SubscriptionDate;
                    LicenseEntity.ExpirationDate = Licence["0"].ExpirationDate;

                    // An unset posted date binds as DateTime.MinValue, so a license left without
                    // an expiration date is stored as DateTime.MaxValue, which means it never
                    // expires.
                    if (LicenseEntity.ExpirationDate == DateTime.MinValue)
                    {
                        LicenseEntity.ExpirationDate = DateTime.MaxValue;
                    }

                    LicenseEntity.NumberUsers = Licence["0"].NumberUsers;
                    LicenseEntity.NumberActiveUsers = 0;

                    LicenseEntity.tblCompany = licensingDbEntities.tblCompany.Single(x => x.ID == LicenseEntity.CompanyID);
                    string keyGenstring = keyGen.KeyGenerator;
                    // KeyGen takes the generator string by ref and may replace it. The new value
                    // is written back to the generator row further down, so the next license
                    // starts from the state this one left.
                    LicenseEntity.KeyLicense = LicenceEncryptLib.KeyGen(ref keyGenstring, LicenseEntity.tblCompany.Code, LicenseEntity.SubscriptionDate, licenseType.Hash);

                    LicenseEntity.tblCompany = licensingDbEntities.tblCompany.Single(x => x.ID == LicenseEntity.CompanyID);
                    LicenseEntity.tblLicenseType = licenseType;
                    LicenseEntity.tblSubscriptionPack = licensingDbEntities.tblSubscriptionPack.Single(x => x.ID == LicenseEntity.SubscriptionPackID);


                    // MetaTXT renders the license's byte form as text, which is split on
                    // Environment.NewLine into the lines written to the key file.
                    string[] keyFileByte = MetaTXT.LicenceByteData(LicenseEntity.Bytes()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    // The file name joins the company name and code, the type, the license type
                    // name and the pack name. That string is encrypted with the license type's
                    // hash and passed through StringDecToHex.
                    string NameOfKeyFile = StringSequence.Encrypt(LicenseEntity.tblCompany.Name + LicenseEntity.tblCompany.Code + LicenseEntity.tblLicenseType.Type + LicenseEntity.tblLicenseType.Name + LicenseEntity.tblSubscriptionPack.Name, LicenseEntity.tblLicenseType.Hash);
                    NameOfKeyFile = StringSequence.StringDecToHex(NameOfKeyFile);
                    FileManager.CreateFile("~/Storage/Subscriptions", NameOfKeyFile, ".txt", keyFileByte);
                    string subscriptionFilePath = FileManager.FileCurrentPath("~/Storage/Subscriptions", NameOfKeyFile, ".txt");
                    // The second file, with "Decrypt" added to its name, holds what
                    // LicenseDecryptLib.LicenseReader returns for the file just written.
                    FileManager.CreateFile("~/Storage/Subscriptions", NameOfKeyFile+"Decrypt", ".txt", LicenseDecryptLib.LicenseReader(subscriptionFilePath));

                    keyGen.KeyGenerator = keyGenstring;
                    // Marking the entry Modified makes SaveChanges update the generator row. This
                    // save runs before the license insert, so the generator has already advanced
                    // even if that insert fails and is caught silently.
                    licensingDbEntities.Entry(keyGen).State = EntityState.Modified;
                    licensingDbEntities.SaveChanges();


                    licensingDbEntities.tblLicense.Add(LicenseEntity);
                    try
                    {
                        licensingDbEntities.SaveChanges();
                    }
                    catch (DbUpdateException)
                    {
                    }
                    List<tblLicense> subscriptions = licensingDbEntities.tblLicense.ToList();
                    return View("Index", subscriptions);
                    


                }
                else
                {
                    ViewBag.Message = JavascriptService.JsMessageAlerte("veillez choisir une licence et un pack");
                    return View();
                }
            }
            else
            {
                ViewBag.Message = JavascriptService.JsMessageAlerte("veillez choisir une licence");
                return View();
            }

        }

        [HttpPost]
        public ActionResult SelectSubscriptionPack(int LicenseTypeID = 0)
        {
            // LicenseTypeID defaults to 0 when it is not posted. In that case an empty type is
            // passed, so the partial renders without a selected type.
            if (LicenseTypeID > 0)
            {
                ViewData["LicenseTypeSelected"] = licensingDbEntities.tblLicenseType.Single(x => x.ID == LicenseTypeID);
                return PartialView();
            }
            ViewData["LicenseTypeSelected"] = new tblLicenseType();
            return PartialView();
        }
        [HttpPost]
        public ActionResult SelectCompany()
        {
            List<tblCompany> Companies = licensingDbEntities.tblCompany.ToList();
            ViewData["Companies"] = Companies;

            return PartialView();
        }
        [HttpPost]
        public ActionResult AddCompany()
        {
            return PartialView();
        }

        public int CreateCompagny(tblCompany NewCompanyModel)
        {
            int newid = 0;
            tblCompany newCompany = new tblCompany();
            newCompany.Name = NewCompanyModel.Name;
            newCompany.Email = NewCompanyModel.Email;
            // A null password stays null; otherwise only its hash is stored. The company code is a
            // newly generated ID of size Nano and does not depend on the posted model.
            newCompany.Password = NewCompanyModel.Password == null ? null : StringSequence.HASHPassword(NewCompanyModel.Password);
            newCompany.Code = StringSequence.GenerateStringID(StringSequenceSize.Nano);
            newCompany.CreateAt = DateTime.Now;

            newCompany.tblLicense = NewCompanyModel.tblLicense;
            newCompany.tblCompanyUser = NewCompanyModel.tblCompanyUser;

            licensingDbEntities.tblCompany.Add(newCompany);

            try
            {
                licensingDbEntities.SaveChanges();
                // The ID is read after SaveChanges, once the database has assigned it. On a
                // DbUpdateException, newid stays 0.
                newid = newCompany.ID;
            }
            catch (DbUpdateException e)
            {
                //Server-side application for CheckEmail		
                System.Data.SqlClient.SqlException s = e.GetBaseException() as System.Data.SqlClient.SqlException;

                if (s != null)
                {
                    if (s.Number == 2627 || s.Number == 2601)
                    {
                        ViewBag.Message = "Adress Email " + JsMessageAlerte(NewCompanyModel.Email) + "déjà utilisé !";

                    }
                }
            }

            return newid;
        }


        private string JsMessageAlerte(string message)
        {
            return "<script>alert(' " + HttpUtility.JavaScriptStringEncode(message) + " ');</script>";
        }


    }
}
