<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.DownloadVirtual.Upload_process" %>
