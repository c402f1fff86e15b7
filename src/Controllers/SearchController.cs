/*
 * Builds the partial "SearchResult" view from database queries run on thread-pool tasks. Each
 * public action creates an empty view model and passes it to a helper, which starts tasks that
 * write their results straight into that model. The action copies those tasks into an array and
 * awaits them all before rendering. Search fills modules plus the current role's module
 * definitions whose module name contains the key, ignoring case. CustomerSearch fills the
 * customers whose full name contains the key, case-sensitively.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class SearchController : BaseController
    {
        public async Task<PartialViewResult> Search(string searchKey)
        {
            // The array length matches the two tasks that GetSearchResult starts.
            Task[] tasks = new Task[2];
            int i = 0;
            SearchViewModel viewModel = new SearchViewModel();

            viewModel.SearchKey = searchKey;

                //this block of code will get data in parallel by spinning off a task for each query
                List<Task> TaskList = GetSearchResult(searchKey,viewModel);

                //array of tasks
                foreach (Task tsk in TaskList)
                {
                    tasks[i] = tsk;
                    i++;
                }
            
            //wait until all tasks have completed before proceeding
            await Task.WhenAll(tasks);
            // Rendering happens only after every task has finished writing into viewModel.
            return PartialView("SearchResult", viewModel);
        }

        private List<Task> GetSearchResult(string search,SearchViewModel model)
        {

            List<Task> TaskList = new List<Task>();

            // Each task opens its own context, because a DbContext is not meant to be used from
            // several threads at once.
            Task modulesTask = Task.Factory.StartNew(() => {
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    model.Modules= context.qmModule.ToList();
                }
            });
            TaskList.Add(modulesTask);

            Task moduleDefinitionsTask = Task.Factory.StartNew(() => {
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    // The user's role decides which module definitions can appear in the result.
                    int UserID = Convert.ToInt32(Session["MagicUser"].ToString());
                    qmUser user = context.qmUser.Find(UserID);
                    model.Modules = context.qmModule.ToList();
                    // The role filter runs in the database, while the name filter runs in memory
                    // with both sides lowercased, so "Sales" matches the key "sAL". A null key
                    // becomes "", which every name contains, so all of the role's definitions are
                    // returned.
                    List< qmModuleDefinition> ModulesList = context.qmModuleDefinition.Where(modules => modules.UserRoleID == user.UserRoleID).ToList();
                    model.ModuleDefinitions = ModulesList.Where(modules => modules.qmModule.ModuleName.ToLower().Contains((search ?? "").ToLower())).ToList();
                }
            });
            TaskList.Add(moduleDefinitionsTask);
            return TaskList;
        }

        public async Task<PartialViewResult> CustomerSearch(string searchKey)
        {
            // The array length matches the single task started by GetCustomerSearchResult.
            Task[] tasks = new Task[1];
            int i = 0;
            SearchViewModel viewModel = new SearchViewModel();

            viewModel.SearchKey = searchKey;

            //this block of code will get data in parallel by spinning off a task for each query
            List<Task> TaskList = GetCustomerSearchResult(searchKey, viewModel);

            //array of tasks
            foreach (Task tsk in TaskList)
            {
                tasks[i] = tsk;
                i++;
            }

            //wait until all tasks have completed before proceeding
            await Task.WhenAll(tasks);
            return PartialView("SearchResult", viewModel);
        }

        private List<Task> GetCustomerSearchResult(string search, SearchViewModel model)
        {

            List<Task> TaskList = new List<Task>();

            Task customersTask = Task.Factory.StartNew(() => {
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    // The list is assigned before filtering, so a search with no matches yields an
                    // empty list rather than null.
                    model.Customers = new List<qmCustomer>();
                    // Every customer is loaded, and the filtering happens in memory.
                    List<qmCustomer> customers = context.qmCustomer.ToList();
                    foreach (qmCustomer c in customers)
                    {
                        // Name and surname are joined by one space, so "Ann Lee" matches the key
                        // "n L". The Contains check is ordinal and case-sensitive, so "ann" does
                        // not match, and a null key becomes "", which matches everyone.
                        string customername = c.Name + " " + c.Surname;
                        if (customername.Contains(search ?? ""))
                        {
                            model.Customers.Add(c);
                        }

                    }
                    
                }
            });
            TaskList.Add(customersTask);

            return TaskList;
        }

    }
}
