CREATE TABLE content (Id TEXT(250) PRIMARY KEY, HtmlContent MEMO, DateCreated DATETIME, DateModified DATETIME);
