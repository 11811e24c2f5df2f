/*
 * Generic data access for entities derived from AbstractEntity. Each method opens its own context
 * and disposes it before returning, so no tracked state carries over between calls. GetAll and
 * GetPaginated read through LoginDbContext, while the other methods use QuadeVanEntities. Add and
 * Update stamp audit fields from the principal given at construction before saving.
 */
using QuadeVan.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Security.Principal;

namespace QuadeVan.Repository
{
    public class AbstractRepository<T> where T : AbstractEntity
    {
        /// <summary>
        /// Supplies the name written into the audit fields on Add and Update.
        /// </summary>
        private readonly IPrincipal _user;

        public AbstractRepository(IPrincipal user)
        {
            _user = user;
        }

        public List<T> GetAll()
        {
            using (LoginDbContext db = new LoginDbContext())
            {
                var dbSet = db.Set<T>();
                return dbSet.ToList();
            }
        }

        public List<T> GetPaginated(int pagesize, int page)
        {
            using (LoginDbContext db = new LoginDbContext())
            {
                var dbSet = db.Set<T>();
                IEnumerable<T> rows = dbSet.ToList();
                // The whole table is loaded first and paging runs in memory. Page is zero-based:
                // with pagesize 10 and page 2, 20 rows are skipped and rows 21–30 are returned.
                return rows.Skip(pagesize * page).Take(pagesize).ToList();
            }
        }

        public T GetById(int i)
        {
            using (QuadeVanEntities db = new QuadeVanEntities())
            {
                var dbSet = db.Set<T>();
                var filter = dbSet.ToList().Where(x => x.ID == i);
                // First throws InvalidOperationException when no row has ID i.
                return filter.First();
            }
        }

        public int Delete(T obj)
        {
            using (QuadeVanEntities db = new QuadeVanEntities())
            {
                var dbSet = db.Set<T>();
                // Matching uses Equals against every row loaded by this context, and First throws
                // if none matches.
                var filter = dbSet.ToList().Where(x => x.Equals(obj));
                var entity = filter.First();
                dbSet.Remove(entity);
                db.SaveChanges();
                return 0;
            }
        }  

        public int Update(T obj)
        {
            using (QuadeVanEntities db = new QuadeVanEntities())
            {

                var dbSet = db.Set<T>();
                // The audit fields are set first: for an existing row AddOrUpdate copies obj's
                // values into the tracked row and does not attach obj itself.
                SetAuditoriaModificacion(obj, _user);
                dbSet.AddOrUpdate(obj);
                db.SaveChanges();
                return 0;
            }
        }

        private void SetAuditoriaCreacion(T obj, IPrincipal user)
        {
            obj.USUARIO_CREACION = user.Identity.Name;
            // DateTime.Now records local time.
            obj.FECHA_CREACION = DateTime.Now;
        }


        private void SetAuditoriaModificacion(T obj, IPrincipal user)
        {
            obj.USUARIO_MODIFICACION = user.Identity.Name;
            obj.FECHA_MODIFICACION = DateTime.Now;
        }
        public int Add(T obj)
        {
            using (QuadeVanEntities db = new QuadeVanEntities())
            {
                try { 
                    var dbSet = db.Set<T>();
                    SetAuditoriaCreacion(obj, _user);
                    dbSet.Add(obj);
                    // Entity Framework validation is switched off for this save only, because the
                    // setting lives on this short-lived context.
                    db.Configuration.ValidateOnSaveEnabled = false;
                    db.SaveChanges();
                
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // A bare throw rethrows the original exception with its stack trace after the
                    // message is logged.
                    throw;
                }

                return 0;
            }
        }
    }
}
