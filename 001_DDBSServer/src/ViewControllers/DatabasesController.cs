/*
 * Lists and adds shard records kept in a document store, for logged-in users only. Index queries
 * every Shard and hands the list to its view. Add builds a Shard from posted form fields, stores
 * it in its own session, pauses, then redirects back to Index. A failure in either action puts a
 * short message and the full exception text into the view bag instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DDBS_Server.Models;
using DDBS_test;

namespace DDBS_Server.ViewControllers
{
    [Authorize]
    public class DatabasesController : Controller
    {
        // GET: Databases
        public ActionResult Index()
        {
            using (var s = RavenContext.CreateSession())
            {
                var shardlist = new List<Shard>();
                try
                {
                    shardlist = s.Query<Shard>().ToList();
                    // Set only after a successful query, so on failure the view gets a null shard
                    // list alongside Error.
                    ViewBag.shards = shardlist;
                }
                catch(Exception ex){
                    ViewBag.Error = "Cannot load databases.";
                    ViewBag.ErrorDetail = ex.ToString();
                }
                
            }
            return View();
        }

        // GET: Databases/Details/5
        public ActionResult Details(int id)
        {
            return View();
        }

        // POST: Databases/Add
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Add(FormCollection collection)
        {
            try
            {
                Shard shard = new Shard();
                // A form field missing from the post leaves the matching property null; the store
                // call still runs.
                shard.Name = collection["dbName"];
                shard.Identifier = collection["dbIdentifier"];
                shard.URL = collection["dbURL"];
                shard.DB = collection["dbShard"];
                using (var s = RavenContext.CreateSession())
                {
                    s.Store(shard);
                    s.SaveChanges();
                }
                // Blocks the request thread for one second after saving, before Index queries the
                // list again.
                System.Threading.Tasks.Task.Delay(1000).Wait();
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                // A failure shows the list page with the error in place of the list.
                ViewBag.Error = "Cannot store the database.";
                ViewBag.ErrorDetail = ex.ToString();
                return View("Index");
            }
        }

        // GET: Databases/Edit/5
        public ActionResult Edit(int id)
        {
            return View();
        }

        // POST: Databases/Edit/5
        [HttpPost]
        public ActionResult Edit(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        // GET: Databases/Delete/5
        public ActionResult Delete(int id)
        {
            return View();
        }
    }
}
