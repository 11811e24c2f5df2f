// Stand-in EF6 provider for PostgreSQL over Npgsql: the DbProviderServices that EF finds under invariant name "Npgsql".
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using Npgsql;
using NpgsqlTypes;

namespace NpgsqlEF6
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();
        static readonly NpgsqlProviderManifest Manifest = new NpgsqlProviderManifest();

        // The manifest token does not depend on the server: no connection is opened.
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The Npgsql EF6 provider opens the connection here and returns the server version as
            // the token.
            return NpgsqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored and one shared manifest is always returned, while the Npgsql
            // EF6 provider builds its manifest from the token.
            return Manifest;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            if (commandTree == null) throw new ArgumentNullException("commandTree");
            var command = new NpgsqlCommand();
            var gen = new NpgsqlSqlGenerator();
            command.CommandText = gen.Generate(commandTree);
            command.CommandType = CommandType.Text;
            foreach (var p in commandTree.Parameters)
                command.Parameters.Add(CreateParameter(p.Key, p.Value, null));
            foreach (var p in gen.Parameters)
                if (!command.Parameters.Contains(p.ParameterName)) command.Parameters.Add(p);
            return CreateCommandDefinition(command);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = value ?? DBNull.Value;
        }

        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var p = new NpgsqlParameter { ParameterName = name, Value = value ?? DBNull.Value };
            var dbType = DbTypeOf(type);
            if (dbType != NpgsqlDbType.Unknown) p.NpgsqlDbType = dbType;
            return p;
        }

        internal static NpgsqlDbType DbTypeOf(TypeUsage type)
        {
            var prim = type == null ? null : type.EdmType as PrimitiveType;
            if (prim == null) return NpgsqlDbType.Unknown;
            switch (prim.Name.ToLowerInvariant())
            {
                case "date": return NpgsqlDbType.Date;
                case "varchar": return NpgsqlDbType.Varchar;
            }
            switch (prim.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                default: return NpgsqlDbType.Unknown;
            }
        }
    }
}
