<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.Thumbnail.Thumbnail_Process" %>
