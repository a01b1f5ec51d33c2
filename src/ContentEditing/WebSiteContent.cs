/*
 * Defines the contract the editor uses for storage, and a LINQ to SQL mapping of a content table
 * with a DataContext that exposes it. Content holds one record: an ID key, HTML, and created and
 * modified times. Each setter raises PropertyChanging and then PropertyChanged only when the value
 * actually differs, which lets the DataContext track edits. WebSiteContent uses a shared
 * attribute-based mapping unless a mapping source is passed in.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ContentEditing
{
	/// <summary>
	/// TryLoadContent must return null when no record exists, because the editor relies on that
	/// null to choose between insert and update. InsertContent returns the creation time and
	/// UpdateContent the modification time.
	/// </summary>
	public interface IContentDataProvider
	{
		void OpenConnection();
		void CloseConnection();
		string TryLoadContent(string contentId, out DateTime dateModified, out DateTime dateCreated);
		DateTime InsertContent(string contentId, string htmlContent);
		DateTime UpdateContent(string contentId, string htmlContent);
		void DeleteContent(string contentId);
	}
	
	/// <summary>
	/// With no Name given, the table name is taken from the class name.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute]
	public class Content : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private string _Id;
		
		private string _HtmlContent;
		
		private System.DateTime _DateCreated;
		
		private System.DateTime _DateModified;
		
		public Content()
		{
		}
		
		/// <summary>
		/// IDs are limited to 250 characters. Pending-change IDs add a 14-character prefix, so
		/// content IDs longer than 236 characters do not fit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="NVarChar(250) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never keeps this NText column out of the optimistic-concurrency check on
		/// update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HtmlContent", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string HtmlContent
		{
			get
			{
				return this._HtmlContent;
			}
			set
			{
				if ((this._HtmlContent != value))
				{
					this.SendPropertyChanging();
					this._HtmlContent = value;
					this.SendPropertyChanged("HtmlContent");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated")]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateModified")]
		public System.DateTime DateModified
		{
			get
			{
				return this._DateModified;
			}
			set
			{
				if ((this._DateModified != value))
				{
					this.SendPropertyChanging();
					this._DateModified = value;
					this.SendPropertyChanged("DateModified");
				}
			}
		}

		/// <summary>
		/// One shared instance with an empty property name is reused for every changing
		/// notification.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
        		this.PropertyChanging(this, Content.emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{

			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	public class WebSiteContent : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Built once from the attributes and shared by every context instance.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		public WebSiteContent(string connection) : 
				base(connection, mappingSource)
		{
		}

		public WebSiteContent(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public WebSiteContent(string connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

		public WebSiteContent(System.Data.IDbConnection connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public System.Data.Linq.Table<Content> Contents
		{
			get
			{
				return this.GetTable<Content>();
			}
		}
	}
}
