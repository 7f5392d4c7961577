/*
 * Handles administrator sign-in and sign-up against the licensing database. Sign-in asks the
 * database for an admin id from the email and password, and turns the negative codes into alert
 * messages. On success it stores the admin in Session["ADUser"] and renders the dashboard with
 * every license type; the Index action clears that session entry. Sign-up hashes the password
 * before inserting and turns duplicate-key errors into an email-in-use alert.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Web_App_Licensing.Models.dbContext;
using Web_App_Licensing.Services.JavaScript;
using EncrtiptionLibrary;


namespace Web_App_Licensing.Controllers
{
    public class SignInController : Controller
    {
        LicensingDbEntities licensingDbEntities = new LicensingDbEntities();

        // GET: SignIn
        public ActionResult Index()
        {
            Session["ADUser"] = null;
            return View();
        }
        [HttpPost]
        public ActionResult SignIn(tblAdmin adminModel)
        {
            
                // The result is read as a code: -2 is a wrong password, -1 is an unknown email,
                // and any other value is the admin's ID. If no row comes back, adminId is null and
                // falls to the default branch, where the (int) cast throws.
                int? adminId = licensingDbEntities.CheckAdminExist(adminModel.Email, adminModel.Password).FirstOrDefault();

                string MessageToDisplay=string.Empty;

                switch (adminId)
                {
                    case -2:
                        MessageToDisplay = "Error password"; 
                        break;
                    case -1:
                        MessageToDisplay = "User not exist" ;
                        break;
                    default:
                        MessageToDisplay = "login";
                        tblAdmin adminCurrent = licensingDbEntities.tblAdmin.Single(x => x.ID == (int)adminId);
                        List<tblLicenseType> licenseTypes = licensingDbEntities.tblLicenseType.ToList();

                        Session["ADUser"] = adminCurrent;

                        ViewData["LicenseTypes"] = licenseTypes;

                        // The dashboard view is rendered straight from this post action with
                        // LicenseTypes in ViewData, rather than through a redirect.
                        return View("~/Views/Dashboard/Index.cshtml");

                }
                ViewBag.Message = JavascriptService.JsMessageAlerte(MessageToDisplay);
                return View("Index");
            
        }
        public ActionResult SignUp()
        {
            return View();
        }
        [HttpPost]
        public ActionResult SignUp(tblAdmin adminModel)
        {
            tblAdmin admin = new tblAdmin();

            admin.Firstname = adminModel.Firstname;
            admin.Name = adminModel.Name;
            admin.Email = adminModel.Email;
            admin.Password = StringSequence.HASHPassword(adminModel.Password);

            licensingDbEntities.tblAdmin.Add(admin);
            try
            {
                licensingDbEntities.SaveChanges();
                // JavaScriptStringEncode escapes the email, so quotes or line breaks in it cannot
                // end the string inside the alert script.
                ViewBag.Message = JavascriptService.JsMessageAlerte("Compte Admin " + HttpUtility.JavaScriptStringEncode(adminModel.Email) + " Crée");
            }
            catch (DbUpdateException e)
            {
                //Server-side application for CheckEmail		
                System.Data.SqlClient.SqlException s = e.GetBaseException() as System.Data.SqlClient.SqlException;

                if (s != null)
                {
                    // 2627 and 2601 are SQL Server's unique-constraint and unique-index violation
                    // numbers, and here they are read as the email already being registered. Any
                    // other failure gets the generic not-created alert.
                    if (s.Number == 2627 || s.Number == 2601)
                    {
                        ViewBag.Message = JavascriptService.JsMessageAlerte("Adresse Email " + HttpUtility.JavaScriptStringEncode(adminModel.Email) + "déjà utilisé !");
                        return View();
                    }
                }
                ViewBag.Message = JavascriptService.JsMessageAlerte("Compte Admin non créé");
                return View();
            }
            return View("Index");
            
        }
        
        public ActionResult Forgotpassword()
        {
            return View();
        }
    }

}
