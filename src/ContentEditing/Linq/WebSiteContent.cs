/*
 * Maps a table onto a LINQ to SQL entity and supplies the shared attribute-based mapping that the
 * WebSiteContent data context is built with. Each Content property setter first compares the new
 * value with the stored field. Only when they differ does it raise PropertyChanging, write the
 * field, and then raise PropertyChanged. This lets the context's change tracker see that the
 * entity is about to change and include it in the next SubmitChanges.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.ComponentModel;

namespace ContentEditing.Linq
{
    public partial class WebSiteContent
    {
        /// <summary>
        /// A single AttributeMappingSource shared by every context created through the constructors
        /// that take only a connection, so they all use one mapping built from the Table and Column
        /// attributes below.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();
    }

    #region Mapped Tables

    /// <summary>
    /// With no Name given, the Table attribute maps this class to a table of the same name.
    /// </summary>
    [Table]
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
        /// Primary key; LINQ to SQL identifies, updates and deletes rows by this value, so it must
        /// be unique, non-null and at most 250 characters.
        /// </summary>
        [Column(Storage = "_Id", DbType = "NVarChar(250) NOT NULL", CanBeNull = false, IsPrimaryKey = true)]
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
        /// UpdateCheck.Never leaves this NText column out of the optimistic concurrency comparison
        /// made when a row is updated or deleted.
        /// </summary>
        [Column(Storage = "_HtmlContent", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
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
        
        /// <summary>
        /// No DbType is given, so the column type follows the DateTime property type.
        /// </summary>
        [Column(Storage = "_DateCreated")]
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
        
        [Column(Storage="_DateModified")]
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

        #region PropertyChanging

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// One shared args instance with an empty property name serves every property, so no
        /// allocation happens per change and listeners get no property name from it.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs =
            new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Called before the field is written, so a listener such as the change tracker is notified
        /// while the old value is still in place.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    #endregion
}
