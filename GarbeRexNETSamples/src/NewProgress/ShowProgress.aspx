<%@ Page Language="C#" AutoEventWireup="false" Inherits="GarbeRexNETSamples.NewProgress.ShowProgress" %>
<html>
<body>
Transfer: <%= TransferSize %> MB of <%= TotalSize %> MB (<%= Percent %>%)<br>
Time elapsed: <%= TimeElapsed %> s, time left: <%= TimeLeft %> s, <%= BytesPerSec %> bytes/s<br>
Closed: <%= isUploadClosed %>
</body>
</html>
