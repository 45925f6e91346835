<%@ Page Language="C#" Inherits="SolnoLor.Login" %>
