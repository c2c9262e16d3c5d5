<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.ProgressBar.Progress.Progress_Process" %>
