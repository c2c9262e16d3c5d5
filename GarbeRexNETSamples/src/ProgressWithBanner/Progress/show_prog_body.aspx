<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ProgressWithBanner.Progress.show_prog_body" %>
