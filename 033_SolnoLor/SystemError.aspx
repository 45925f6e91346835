<%@ Page Language="C#" Inherits="SolnoLor.SystemError" %>
