<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.Download.Upload_process" %>
