<%@ WebService Language="C#" Class="VelsaLia.FoodService" %>
