<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.DownloadVirtual.Download" %>
