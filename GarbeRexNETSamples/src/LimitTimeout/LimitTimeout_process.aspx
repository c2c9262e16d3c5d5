<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.LimitTimeout.LimitTimeout_process" %>
