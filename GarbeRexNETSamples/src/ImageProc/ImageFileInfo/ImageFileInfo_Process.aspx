<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ImageProc.ImageFileInfo.ImageFileInfo_Process" %>
