<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.DownloadBlob.Upload_process" %>
