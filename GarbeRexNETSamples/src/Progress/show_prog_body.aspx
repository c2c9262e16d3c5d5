<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.Progress.show_prog_body" %>
