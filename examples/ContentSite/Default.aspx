<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Register Assembly="ContentEditing" Namespace="ContentEditing" TagPrefix="ce" %>
<script runat="server">
	void EnableEditing_Click(object sender, EventArgs e)
	{
		ContentEditor.EnableEditingForCurrentSession();
		// A fresh request, so the control loads the stored content into its preview.
		Response.Redirect(Request.RawUrl);
	}

	void DisableEditing_Click(object sender, EventArgs e)
	{
		ContentEditor.DisableEditingForCurrentSession();
	}
</script>
<html>
<head runat="server">
	<title>Content editor example</title>
</head>
<body>
	<form runat="server">
		<asp:Button ID="EnableEditing" runat="server" Text="Enable editing" OnClick="EnableEditing_Click" />
		<asp:Button ID="DisableEditing" runat="server" Text="Disable editing" OnClick="DisableEditing_Click" />
		<ce:ContentEditor ID="Welcome" ContentId="Welcome" PreserveIdRemapping="true" runat="server" />
	</form>
</body>
</html>
