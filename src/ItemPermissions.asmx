<%@ WebService Language="C#" CodeBehind="ItemPermissions.asmx.cs" Class="ItemPermissions" %>
