// Stand-in EF6 provider for PostgreSQL over Npgsql: the provider manifest (store types and their EDM mapping).
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Text;
using System.Xml;

namespace NpgsqlEF6
{
    public sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "15";
        const char LikeEscape = '~';

        public NpgsqlProviderManifest() : base(ReadManifest()) { }

        static XmlReader ReadManifest()
        {
            var stream = typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlEF6.NpgsqlProviderManifest.xml");
            return XmlReader.Create(stream);
        }

        // Model generation from the database (store schema definition / mapping) is not supported.
        protected override XmlReader GetDbInformation(string informationType)
        {
            // The Npgsql EF6 provider returns its store schema definition and mapping here, so
            // model generation from a database works there but throws in this stub.
            throw new NotSupportedException("NpgsqlEF6 does not provide " + informationType + ".");
        }

        PrimitiveType Store(string name) { return StoreTypeNameToStorePrimitiveType[name]; }

        static Facet FacetOf(TypeUsage type, string name)
        {
            Facet f;
            return type.Facets.TryGetValue(name, false, out f) ? f : null;
        }

        static int? IntFacet(TypeUsage type, string name)
        {
            var f = FacetOf(type, name);
            return f == null || f.Value == null || f.IsUnbounded ? (int?)null : Convert.ToInt32(f.Value);
        }

        static byte? ByteFacet(TypeUsage type, string name)
        {
            var f = FacetOf(type, name);
            return f == null || f.Value == null || f.IsUnbounded ? (byte?)null : Convert.ToByte(f.Value);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (storeType == null) throw new ArgumentNullException("storeType");
            var name = storeType.EdmType.Name.ToLowerInvariant();
            if (!StoreTypeNameToEdmPrimitiveType.ContainsKey(name))
                throw new ArgumentException("The store type '" + name + "' is not supported by NpgsqlEF6.");
            var edm = StoreTypeNameToEdmPrimitiveType[name];
            switch (name)
            {
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "varchar":
                    {
                        var len = IntFacet(storeType, "MaxLength");
                        return len.HasValue ? TypeUsage.CreateStringTypeUsage(edm, true, false, len.Value)
                                            : TypeUsage.CreateStringTypeUsage(edm, true, false);
                    }
                case "numeric":
                    {
                        var p = ByteFacet(storeType, "Precision");
                        var s = ByteFacet(storeType, "Scale");
                        return p.HasValue && s.HasValue ? TypeUsage.CreateDecimalTypeUsage(edm, p.Value, s.Value)
                                                        : TypeUsage.CreateDecimalTypeUsage(edm);
                    }
                case "timestamp":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, ByteFacet(storeType, "Precision"));
                case "date":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            if (edmType == null) throw new ArgumentNullException("edmType");
            var prim = edmType.EdmType as PrimitiveType;
            if (prim == null) throw new ArgumentException("NpgsqlEF6 cannot map the type '" + edmType + "' to a store type.");
            switch (prim.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(Store("bool"));
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return TypeUsage.CreateDefaultTypeUsage(Store("int2"));
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(Store("int4"));
                case PrimitiveTypeKind.Int64: return TypeUsage.CreateDefaultTypeUsage(Store("int8"));
                case PrimitiveTypeKind.Single: return TypeUsage.CreateDefaultTypeUsage(Store("float4"));
                case PrimitiveTypeKind.Double: return TypeUsage.CreateDefaultTypeUsage(Store("float8"));
                case PrimitiveTypeKind.Guid: return TypeUsage.CreateDefaultTypeUsage(Store("uuid"));
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(Store("bytea"), false);
                case PrimitiveTypeKind.Decimal:
                    {
                        var p = ByteFacet(edmType, "Precision");
                        var s = ByteFacet(edmType, "Scale");
                        return TypeUsage.CreateDecimalTypeUsage(Store("numeric"), p ?? 18, s ?? 4);
                    }
                case PrimitiveTypeKind.String:
                    {
                        var len = IntFacet(edmType, "MaxLength");
                        return len.HasValue && len.Value <= 10485760
                            ? TypeUsage.CreateStringTypeUsage(Store("varchar"), true, false, len.Value)
                            : TypeUsage.CreateStringTypeUsage(Store("text"), true, false);
                    }
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(Store("timestamp"), ByteFacet(edmType, "Precision"));
                // DateTimeOffset falls to this default and throws here, while the Npgsql EF6
                // provider maps it to timestamptz.
                default:
                    throw new NotSupportedException("NpgsqlEF6 has no store type for the EDM type " + prim.PrimitiveTypeKind + ".");
            }
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = LikeEscape;
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            if (argument == null) throw new ArgumentNullException("argument");
            var sb = new StringBuilder(argument.Length);
            foreach (var c in argument)
            {
                if (c == '%' || c == '_' || c == LikeEscape) sb.Append(LikeEscape);
                sb.Append(c);
            }
            return sb.ToString();
        }

        public override bool SupportsInExpression() { return true; }

        public override bool SupportsIntersectAndUnionAllFlattening() { return true; }
    }
}
