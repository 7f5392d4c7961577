/*
 * Stores a posted license type, with a keyed set of subscription packs, as one new license type
 * row that has its packs attached. It uses a database context held by the controller. Update
 * failures are caught and any underlying SQL exception is written to the console. The Index view
 * is returned whether or not the save succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Web;
using System.Web.Mvc;
using Web_App_Licensing.Models.dbContext;
using EncrtiptionLibrary;
namespace Web_App_Licensing.Controllers
{
    public class LicenseTypeController : Controller
    {
        // GET: LicenseType
        LicensingDbEntities licensingDbEntities = new LicensingDbEntities();
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Create(tblLicenseType licenceTypeModel, IDictionary<string,tblSubscriptionPack> SubscriptionPack)
        {
            tblLicenseType licenseType= new tblLicenseType();
            licenseType.Name = licenceTypeModel.Name;
            licenseType.Type = licenceTypeModel.Type; 
            licenseType.Code = licenceTypeModel.Code;
            // Only each pack's Name is carried over and the dictionary keys are ignored, so an
            // empty dictionary gives a type with no packs.
            foreach (var Subscription in SubscriptionPack)
            {
                licenseType.tblSubscriptionPack.Add(new tblSubscriptionPack(Subscription.Value.Name));
            }
            licensingDbEntities.tblLicenseType.Add(licenseType);
            

            try
            {
                licensingDbEntities.SaveChanges();
            }
            catch (DbUpdateException e)
            {
                System.Data.SqlClient.SqlException s = e.GetBaseException() as System.Data.SqlClient.SqlException;

                if (s != null)
                {
                    System.Console.WriteLine(s);
                }
            }
            return View("Index");
        }
    }
}
