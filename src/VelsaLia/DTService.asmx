<%@ WebService Language="C#" Class="VelsaLia.DTService" %>
