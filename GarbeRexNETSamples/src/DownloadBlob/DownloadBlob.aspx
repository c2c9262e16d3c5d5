<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.DownloadBlob.Download" %>
