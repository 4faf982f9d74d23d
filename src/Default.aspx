<%@ Page Title="PYRefresh" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="PYRefresh._Default" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="img" runat="server" ImageUrl="~/logo.png" AlternateText="PYRefresh" />
    <asp:Label ID="lblUser" runat="server" />
    <asp:Panel ID="pan" runat="server">
        <asp:Label ID="lblPlant" runat="server" Text="Plant:" AssociatedControlID="ddlPlants" />
        <%-- Each plant's text is the name of its connection string in Web.config. --%>
        <asp:DropDownList ID="ddlPlants" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPlants_SelectedIndexChanged">
            <asp:ListItem Text="" />
            <asp:ListItem Text="Plant1" />
            <asp:ListItem Text="Plant2" />
        </asp:DropDownList>
        <asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="btnRefresh_Click" />
        <asp:Button ID="btnStartJob" runat="server" Text="Start Job" OnClick="btnStartJob_Click" />
    </asp:Panel>
    <asp:Label ID="lblError" runat="server" ForeColor="Red" />
    <asp:GridView ID="gvDB" runat="server" AutoGenerateColumns="false" DataKeyNames="CopyParamsID"
        OnRowEditing="gvDB_RowEditing" OnRowCancelingEdit="gvDB_RowCancelingEdit" OnRowUpdating="gvDB_RowUpdating">
        <Columns>
            <asp:CommandField ShowEditButton="true" />
            <asp:BoundField DataField="CopyParamsID" HeaderText="CopyParamsID" ReadOnly="true" />
            <asp:BoundField DataField="TableName" HeaderText="TableName" ReadOnly="true" />
            <asp:TemplateField HeaderText="NeedProcess">
                <ItemTemplate>
                    <asp:CheckBox ID="chkBoxNeedProcess" runat="server" Checked='<%# Eval("NeedProcess") %>' Enabled="false" />
                </ItemTemplate>
                <EditItemTemplate>
                    <asp:CheckBox ID="chkBoxNeedProcess" runat="server" Checked='<%# Bind("NeedProcess") %>' />
                </EditItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="UserName" HeaderText="UserName" ReadOnly="true" />
        </Columns>
    </asp:GridView>
</asp:Content>
