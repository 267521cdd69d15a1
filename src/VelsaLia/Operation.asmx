<%@ WebService Language="C#" Class="VelsaLia.Operation" %>
