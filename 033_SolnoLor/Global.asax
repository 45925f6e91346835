<%@ Application Language="C#" Inherits="SolnoLor.Global" %>
