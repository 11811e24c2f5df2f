// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity, .EntityFramework), which is not served here.
// Users and roles live in the AspNet* tables of the quadevan database; only the members QuadeVan calls.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        public static string GetUserName(this IIdentity identity)
        {
            // A null identity gives null here, whereas ASP.NET Identity 2 throws
            // ArgumentNullException.
            return identity == null ? null : identity.Name;
        }
    }

    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            Errors = errors;
            // An empty error list succeeds here, whereas in ASP.NET Identity 2 this constructor
            // always gives a failed result and only Success has Succeeded true.
            Succeeded = errors.Length == 0;
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get { return new IdentityResult(); } }
    }

    /// <summary>PBKDF2 (HMAC-SHA1, 1000 rounds): base64 of a 16-byte salt followed by the 32-byte key.</summary>
    public class PasswordHasher
    {
        public virtual string HashPassword(string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return Convert.ToBase64String(salt.Concat(Derive(password, salt)).ToArray());
        }

        public virtual bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (string.IsNullOrEmpty(hashedPassword) || password == null) return false;
            // ASP.NET Identity 2 stores a leading format byte before the salt, 49 bytes in all, so
            // its hashes fail the 48-byte check here. There the method also returns
            // PasswordVerificationResult instead of bool and throws on a null password.
            var bytes = Convert.FromBase64String(hashedPassword);
            if (bytes.Length != 48) return false;
            return Derive(password, bytes.Take(16).ToArray()).SequenceEqual(bytes.Skip(16));
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 1000)) return kdf.GetBytes(32);
        }
    }

    public class UserManager<TUser> : IDisposable where TUser : IdentityUser
    {
        public UserManager(UserStore<TUser> store)
        {
            Store = store;
            PasswordHasher = new PasswordHasher();
        }

        protected UserStore<TUser> Store { get; private set; }
        public PasswordHasher PasswordHasher { get; set; }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return Task.FromResult(Store.Users.FirstOrDefault(u => u.UserName == userName));
        }

        /// <summary>The user with that name and password, or null.</summary>
        public async Task<TUser> FindAsync(string userName, string password)
        {
            var user = await FindByNameAsync(userName);
            return user != null && PasswordHasher.VerifyHashedPassword(user.PasswordHash, password) ? user : null;
        }

        public Task<IList<string>> GetRolesAsync(string userId)
        {
            return Task.FromResult(Store.RoleNames(userId));
        }

        public async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            // Only the id, name and role claims are added, whereas ASP.NET Identity 2 also adds an
            // identity-provider claim and the security stamp claim.
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            foreach (var role in await GetRolesAsync(user.Id))
                identity.AddClaim(new Claim(ClaimTypes.Role, role));
            return identity;
        }

        public void Dispose()
        {
            Store.Dispose();
        }
    }

    public class RoleManager<TRole> : IDisposable where TRole : IdentityRole
    {
        public RoleManager(RoleStore<TRole> store)
        {
            Store = store;
        }

        protected RoleStore<TRole> Store { get; private set; }
        public IQueryable<TRole> Roles { get { return Store.Roles; } }

        public Task<IdentityResult> CreateAsync(TRole role) { return Validate(role) ?? Store.SaveAsync(role, EntityState.Added); }
        public Task<IdentityResult> UpdateAsync(TRole role) { return Validate(role) ?? Store.SaveAsync(role, EntityState.Modified); }
        public Task<IdentityResult> DeleteAsync(TRole role) { return Store.SaveAsync(role, EntityState.Deleted); }
        public Task<TRole> FindByIdAsync(string roleId) { return Task.FromResult(Store.Roles.FirstOrDefault(r => r.Id == roleId)); }

        /// <summary>A failed result for an empty name or one that another role has, else null.</summary>
        private Task<IdentityResult> Validate(TRole role)
        {
            if (string.IsNullOrWhiteSpace(role.Name))
                return Task.FromResult(new IdentityResult("El nombre del rol es requerido."));
            if (Store.Roles.Any(r => r.Name == role.Name && r.Id != role.Id))
                return Task.FromResult(new IdentityResult("El rol " + role.Name + " ya existe."));
            return null;
        }

        public void Dispose()
        {
            Store.Dispose();
        }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new List<IdentityUserRole>();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public DateTime? LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; set; }
    }

    public class IdentityRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
        }

        public IdentityRole(string roleName) : this()
        {
            Name = roleName;
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class IdentityUserRole
    {
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }

    /// <summary>Maps the users, roles and user-role link to AspNetUsers, AspNetRoles and AspNetUserRoles.</summary>
    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// throwIfV1Schema is ignored, whereas in ASP.NET Identity 2 true makes the context throw
        /// on a version 1 schema.
        /// </summary>
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema) : this(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<IdentityRole> Roles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("public");
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers").HasMany(u => u.Roles).WithRequired().HasForeignKey(r => r.UserId);
            modelBuilder.Entity<IdentityRole>().ToTable("AspNetRoles");
            modelBuilder.Entity<IdentityUserRole>().ToTable("AspNetUserRoles").HasKey(r => new { r.UserId, r.RoleId });
        }
    }

    public class UserStore<TUser> : IDisposable where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
        public IQueryable<TUser> Users { get { return Context.Set<TUser>(); } }

        public IList<string> RoleNames(string userId)
        {
            return (from ur in Context.Set<IdentityUserRole>()
                    join r in Context.Set<IdentityRole>() on ur.RoleId equals r.Id
                    where ur.UserId == userId
                    select r.Name).ToList();
        }

        public void Dispose()
        {
            // The context is always disposed here, whereas the ASP.NET Identity 2 store disposes
            // it only when DisposeContext is set.
            Context.Dispose();
        }
    }

    public class RoleStore<TRole> : IDisposable where TRole : IdentityRole
    {
        public RoleStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
        public IQueryable<TRole> Roles { get { return Context.Set<TRole>(); } }

        public async Task<IdentityResult> SaveAsync(TRole role, EntityState state)
        {
            if (role == null) throw new ArgumentNullException("role");
            Context.Entry(role).State = state;
            await Context.SaveChangesAsync();
            return IdentityResult.Success;
        }

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
