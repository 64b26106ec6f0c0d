<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.GlobalReferencesBase" %>
