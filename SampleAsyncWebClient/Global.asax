<%@ Application Language="C#" Inherits="SampleAsyncWebClient.Global" %>
