/*
 * Plain row for a role with a string Id and Name, whose constructor starts AspNetUsers as an empty
 * HashSet so a new object never holds null there.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class AspNetRoles
    {
        public AspNetRoles()
        {
            this.AspNetUsers = new HashSet<AspNetUsers>();
        }
    
        public string Id { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<AspNetUsers> AspNetUsers { get; set; }
    }
}
