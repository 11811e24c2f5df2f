/*
 * Claim row holding an int Id, a string UserId, a ClaimType and ClaimValue pair, and an
 * AspNetUsers reference.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AspNetUserClaims
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    
        public virtual AspNetUsers AspNetUsers { get; set; }
    }
}
