<%@ WebHandler Language="C#" Class="dalnevo.ashx.getThumbnai" %>
