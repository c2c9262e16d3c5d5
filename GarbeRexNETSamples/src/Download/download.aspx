<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.Download.Download" %>
