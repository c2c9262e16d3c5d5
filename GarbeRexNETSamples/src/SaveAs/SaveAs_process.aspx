<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.SaveAs.SaveAs_process" %>
