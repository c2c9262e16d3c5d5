<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.SaveAsUserUnique.SaveAsUserUnique_process" %>
