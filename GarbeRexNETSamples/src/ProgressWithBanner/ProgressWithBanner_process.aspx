<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ProgressWithBanner.ProgressWithBanner_process" %>
