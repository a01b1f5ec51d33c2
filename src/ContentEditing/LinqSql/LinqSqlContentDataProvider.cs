/*
 * Implements IContentDataProvider by reading and writing Content rows through a LINQ to SQL data
 * context built from the "ContentEditor.WebContentDatabase" connection string. OpenConnection must
 * run before the other methods because it creates the context they all use. That context then
 * lives for the rest of this instance. Each lookup selects by Id with FirstOrDefault, and every
 * write ends with SubmitChanges, which sends the pending insert, update or delete to the database.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Linq;
using ContentEditing.Linq;

namespace ContentEditing.LinqSql
{
    public class LinqSqlContentDataProvider : IContentDataProvider
    {
        /// <summary>
        /// Null until OpenConnection runs; afterwards reused by every call, so entities loaded
        /// through it stay tracked by it.
        /// </summary>
        private ContentEditing.Linq.WebSiteContent webSiteContent;

        #region IContentDataProvider members

        public void OpenConnection()
        {
            // Repeated calls keep the existing context instead of creating a new one.
            if (webSiteContent == null)
            {
                webSiteContent = new ContentEditing.Linq.WebSiteContent(ConfigurationManager.ConnectionStrings["ContentEditor.WebContentDatabase"].ConnectionString);
            }
        }

        public void CloseConnection()
        {
        }

        public String TryLoadContent(String contentId, out DateTime dateModified, out DateTime dateCreated)
        {
            
            // Runs as a SQL query filtered on Id; FirstOrDefault yields null when no row matches.
            var content = webSiteContent.Contents.Where(c => c.Id == contentId).FirstOrDefault();
            if (content != null)
            {
                dateCreated = content.DateCreated;
                dateModified = content.DateModified;
                return content.HtmlContent;
            }
            else
            {
                // A missing row is reported as null content with both dates set to
                // DateTime.MinValue.
                dateCreated = DateTime.MinValue;
                dateModified = DateTime.MinValue;
                return null;
            }            
        }

        public DateTime InsertContent(String contentId, String htmlContent)
        {
            // One timestamp feeds both dates, so a new row starts with DateCreated equal to
            // DateModified.
            DateTime now = DateTime.Now;
            ContentEditing.Linq.Content content = new ContentEditing.Linq.Content();
            content.Id = contentId;
            content.HtmlContent = htmlContent;
            content.DateCreated = now;
            content.DateModified = now;

            webSiteContent.Contents.InsertOnSubmit(content);
            webSiteContent.SubmitChanges();

            return now;
        }

        public DateTime UpdateContent(String contentId, String htmlContent)
        {
            DateTime now = DateTime.Now;
            // If no row has this Id nothing is saved, but the current time is still returned.
            var content = webSiteContent.Contents.Where(c => c.Id == contentId).FirstOrDefault();
            if (content != null)
            {
                content.HtmlContent = htmlContent;
                content.DateModified = now;
                webSiteContent.SubmitChanges();
            }
            return now;
        }

        public void DeleteContent(String contentId)
        {
            var content = webSiteContent.Contents.Where(c => c.Id == contentId).FirstOrDefault();
            if (content != null)
            {
                // DeleteOnSubmit only marks the entity; the DELETE is sent by SubmitChanges. An
                // unknown Id is silently ignored.
                webSiteContent.Contents.DeleteOnSubmit(content);
                webSiteContent.SubmitChanges();
            }
        }

        #endregion   
    }
}
