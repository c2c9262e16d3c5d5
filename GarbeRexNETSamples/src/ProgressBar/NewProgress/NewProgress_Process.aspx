<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ProgressBar.NewProgress.NewProgress_Process" %>
