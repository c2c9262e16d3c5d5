<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ConvertImageFormat.ConvertImageFormat_Process" %>
