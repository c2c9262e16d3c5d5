<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.SaveAsUnique.SaveAsUnique_process" %>
