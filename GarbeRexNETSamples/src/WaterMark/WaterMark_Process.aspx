<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.WaterMark.WaterMark_Process" %>
