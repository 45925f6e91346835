<%@ Page Language="C#" Inherits="SolnoLor.Home" %>
