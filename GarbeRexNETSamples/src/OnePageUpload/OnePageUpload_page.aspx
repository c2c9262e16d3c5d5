<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.OnePageUpload.OnePageUpload" %>
<html>
<body>
<h3>OnePageUpload</h3>
<form method="post" enctype="multipart/form-data" action="OnePageUpload_page.aspx?use=gartefen&amp;ProgressID=1">
<input type="file" name="file1" />
<input type="submit" value="Upload" />
</form>
</body>
</html>
