<%@ Application Language="C#" CodeBehind="Global.asax.cs" Inherits="PYRefresh.Global" %>
