<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.RestrictFileTypes.RestrictFileTypes_process" %>
