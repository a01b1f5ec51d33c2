/*
 * Implements IContentDataProvider with parameterised OleDb commands against a table named content,
 * using the "ContentEditor.WebContentDatabase" connection string. OpenConnection opens one
 * connection that every later command reuses until CloseConnection closes and clears it, so the
 * other calls must come between the two. HTML is stored as Base64 of its UTF-8 bytes: inserts and
 * updates encode it and loads decode it, so rows written any other way will not load. A null Id is
 * sent as an empty string.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Text;

namespace ContentEditing.OleDb
{
    public class OleDbContentDataProvider : IContentDataProvider
    {
        /// <summary>
        /// Null whenever closed; OpenConnection and CloseConnection both check it, so either can be
        /// called repeatedly.
        /// </summary>
        private OleDbConnection dbConnection = null;

        #region IContentDataProvider members

        public void OpenConnection()
        {
            if (dbConnection == null)
            {
                dbConnection = new OleDbConnection(ConfigurationManager.ConnectionStrings["ContentEditor.WebContentDatabase"].ConnectionString);
                dbConnection.Open();
            }
        }

        public void CloseConnection()
        {
            if (dbConnection != null)
            {
                dbConnection.Close();
                dbConnection = null;
            }
        }

        public String TryLoadContent(String contentId, out DateTime dateModified, out DateTime dateCreated)
        {
            // OleDb binds ? placeholders by position, not by the parameter names, so parameters
            // must be added in the order their placeholders appear.
            string sqlStr = "SELECT Id, HtmlContent, DateCreated, DateModified FROM content WHERE Id = ?";
            OleDbCommand dbCommand = new OleDbCommand(sqlStr, dbConnection);
            dbCommand.Parameters.AddWithValue("@Id", contentId ?? String.Empty);
            OleDbDataAdapter dbDataAdapter = new OleDbDataAdapter(dbCommand);

            DataSet dataSet = new DataSet();
            dbDataAdapter.Fill(dataSet);

            // Only the first row is read; when no row matches, content is null and both dates are
            // DateTime.MinValue.
            if (dataSet.Tables[0].Rows.Count != 0)
            {
                Object modifiedObj = dataSet.Tables[0].Rows[0]["DateModified"];
                // A DBNull or other non-DateTime value becomes DateTime.MinValue instead of
                // failing the cast.
                if (modifiedObj is DateTime)
                {
                    dateModified = (DateTime)modifiedObj;
                }
                else
                {
                    dateModified = DateTime.MinValue;
                }
                Object createdObj = dataSet.Tables[0].Rows[0]["DateCreated"];
                if (createdObj is DateTime)
                {
                    dateCreated = (DateTime)createdObj;
                }
                else
                {
                    dateCreated = DateTime.MinValue;
                }

                return Base64Decode((String)dataSet.Tables[0].Rows[0]["HtmlContent"]);
            }
            else
            {
                dateModified = DateTime.MinValue;
                dateCreated = DateTime.MinValue;

                return null;
            }
        }

        public DateTime InsertContent(String contentId, String htmlContent)
        {
            DateTime now = DateTime.Now;

            string sqlStr = "INSERT INTO content(Id,HtmlContent,DateCreated,DateModified) VALUES(?,?,?,?)";
            OleDbCommand dbCommand = new OleDbCommand(sqlStr, dbConnection);
            dbCommand.Parameters.AddWithValue("@Id", contentId ?? String.Empty);
            dbCommand.Parameters.AddWithValue("@HtmlContent", Base64Encode(htmlContent));
            // The Date type is set explicitly, so the parameter is sent as a date rather than
            // taking a type inferred from the value.
            dbCommand.Parameters.Add("@DateCreated", OleDbType.Date).Value = now;
            dbCommand.Parameters.Add("@DateModified", OleDbType.Date).Value = now;
            dbCommand.ExecuteNonQuery();

            return now;
        }

        public DateTime UpdateContent(String contentId, String htmlContent)
        {
            DateTime now = DateTime.Now;

            // Parameters below follow the placeholder order: HtmlContent, DateModified, then Id
            // for the WHERE clause. If the Id is absent no row changes, yet the time is still
            // returned.
            string sqlStr = "UPDATE content SET HtmlContent=?,DateModified=? WHERE Id=?";
            OleDbCommand dbCommand = new OleDbCommand(sqlStr, dbConnection);
            dbCommand.Parameters.AddWithValue("@HtmlContent", Base64Encode(htmlContent));
            dbCommand.Parameters.Add("@DateModified", OleDbType.Date).Value = now;
            dbCommand.Parameters.AddWithValue("@Id", contentId ?? String.Empty);
            dbCommand.ExecuteNonQuery();

            return now;
        }

        public void DeleteContent(String contentId)
        {
            string sqlStr = "DELETE FROM content WHERE Id=?";
            OleDbCommand dbCommand = new OleDbCommand(sqlStr, dbConnection);
            dbCommand.Parameters.AddWithValue("@Id", contentId ?? String.Empty);
            // An unknown Id deletes nothing and raises no error.
            dbCommand.ExecuteNonQuery();
        }

        #endregion

        /// <summary>
        /// Example: "Hi" gives UTF-8 bytes 0x48 0x69, which encode to "SGk=". A null string throws,
        /// so htmlContent must not be null.
        /// </summary>
        private String Base64Encode(String stringToEncode)
        {
            byte[] encodedBytes = Encoding.UTF8.GetBytes(stringToEncode);
            return Convert.ToBase64String(encodedBytes);
        }

        /// <summary>
        /// Throws FormatException if the stored text is not valid Base64.
        /// </summary>
        private String Base64Decode(String stringToDecode)
        {
            byte[] decodedBytes = Convert.FromBase64String(stringToDecode);
            return Encoding.UTF8.GetString(decodedBytes);
        }
    }
}
