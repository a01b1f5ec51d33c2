#pragma warning disable 1591

namespace ContentEditing.Linq
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	public partial class WebSiteContent : System.Data.Linq.DataContext
	{
		#region Public constructors
		public WebSiteContent(string connection) : 
				base(connection, mappingSource)
		{
		}

		public WebSiteContent(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}

		public WebSiteContent(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

		public WebSiteContent(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		#endregion
		public System.Data.Linq.Table<Content> Contents
		{
			get
			{
				return this.GetTable<Content>();
			}
		}
	}
	#pragma warning restore 1591
}
