<%@ Page Language="C#" Inherits="SolnoLor.InvalidBrowser" %>
