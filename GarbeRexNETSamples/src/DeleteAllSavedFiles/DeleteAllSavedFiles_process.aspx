<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.DeleteAllSavedFiles.DeleteAllSavedFiles_process" %>
