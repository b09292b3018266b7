// Stand-in Entity Framework 4 store provider (not a real one): SQL Server, the original store,
// can't be had here, so EF's commands go to SQLite through Mono's Mono.Data.Sqlite. It writes SQL
// for the two command trees this program produces, the list query and the insert, and no others.
namespace MVCSample.Stubs {
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Data.Common.CommandTrees;
	using System.Data.Metadata.Edm;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using Mono.Data.Sqlite;

	/// <summary>
	/// Hands Entity Framework Mono.Data.Sqlite connections, commands and parameters, and, as
	/// IServiceProvider, a services object whose manifest knows only int and nvarchar, unlike SQL
	/// Server's manifest with its many store types.
	/// </summary>
	public class SqliteEfFactory : DbProviderFactory, IServiceProvider {
		public static readonly SqliteEfFactory Instance = new SqliteEfFactory();

		// Mono's System.Data.Entity lacks EF's embedded schemas; EntityFramework 6 holds the same
		// ones under the same names.
		static SqliteEfFactory() {
			AppDomain.CurrentDomain.ResourceResolve += (sender, e) => e.Name.StartsWith("System.Data.Resources.")
				? Assembly.Load("EntityFramework, Version=6.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089") : null;
		}
		public override DbConnection CreateConnection() { return new SqliteConnection(); }
		public override DbCommand CreateCommand() { return new SqliteCommand(); }
		public override DbParameter CreateParameter() { return new SqliteParameter(); }
		public object GetService(Type serviceType) {
			return serviceType == typeof(DbProviderServices) ? new SqliteEfServices() : null;
		}
	}

	class SqliteEfServices : DbProviderServices {
		/// <summary>
		/// A fixed token, where SQL Server's provider derives its token from the server version.
		/// </summary>
		protected override string GetDbProviderManifestToken(DbConnection connection) { return "SQLite"; }
		protected override DbProviderManifest GetDbProviderManifest(string manifestToken) { return new SqliteEfManifest(); }

		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree) {
			var command = new SqliteCommand();
			var query = tree as DbQueryCommandTree;
			var insert = tree as DbInsertCommandTree;
			if (query != null && query.Query is DbProjectExpression) {
				var project = (DbProjectExpression)query.Query;
				command.CommandText = "SELECT " + Columns(project.Projection) + " FROM " + Table(project.Input);
			}
			else if (insert != null) {
				var names = new List<string>();
				foreach (DbSetClause clause in insert.SetClauses) {
					var constant = clause.Value as DbConstantExpression;
					command.Parameters.Add(new SqliteParameter("@p" + names.Count, constant == null ? DBNull.Value : constant.Value));
					names.Add(Quote(((DbPropertyExpression)clause.Property).Property.Name));
				}
				command.CommandText = "INSERT INTO " + Table(insert.Target) + " (" + string.Join(", ", names) + ") VALUES ("
					+ string.Join(", ", command.Parameters.Cast<SqliteParameter>().Select(p => p.ParameterName)) + ")"
					+ (insert.Returning == null ? "" : " RETURNING " + Columns(insert.Returning));
			}
			else {
				throw new NotSupportedException("The SQLite stand-in provider has no SQL for this command: " + tree);
			}
			return CreateCommandDefinition(command);
		}

		// Columns are named after their property, as EF reads returned values by name.
		static string Columns(DbExpression newInstance) {
			return string.Join(", ", ((DbNewInstanceExpression)newInstance).Arguments
				.Select(a => Quote(((DbPropertyExpression)a).Property.Name)).Select(c => c + " AS " + c));
		}
		static string Table(DbExpressionBinding binding) { return Quote(((DbScanExpression)binding.Expression).Target.Name); }
		static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
	}

	class SqliteEfManifest : DbXmlEnabledProviderManifest {
		const string Xml = "<ProviderManifest Namespace=\"SQLite\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
			+ "<Type Name=\"int\" PrimitiveTypeKind=\"Int32\" /><Type Name=\"nvarchar\" PrimitiveTypeKind=\"String\"><FacetDescriptions>"
			+ "<MaxLength Minimum=\"1\" Maximum=\"2147483647\" DefaultValue=\"2147483647\" Constant=\"false\" />"
			+ "<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />"
			+ "</FacetDescriptions></Type></Types></ProviderManifest>";

		public SqliteEfManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

		public override TypeUsage GetEdmType(TypeUsage storeType) {
			return TypeUsage.CreateDefaultTypeUsage(((PrimitiveType)storeType.EdmType).GetEdmPrimitiveType());
		}
		public override TypeUsage GetStoreType(TypeUsage edmType) {
			var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
			return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind));
		}
		/// <summary>
		/// Gives null for every information type, where SQL Server's provider returns its store
		/// schema and mapping descriptions.
		/// </summary>
		protected override XmlReader GetDbInformation(string informationType) { return null; }
	}
}
