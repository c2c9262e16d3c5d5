<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.LimitSize.LimitSize_process" %>
