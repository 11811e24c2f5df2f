/*
 * External login row with LoginProvider and ProviderKey for a UserId, and no separate Id property.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AspNetUserLogins
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }
    
        public virtual AspNetUsers AspNetUsers { get; set; }
    }
}
