<%@ Page Language="C#" Inherits="Jalnevia.Db.Web.Login" %>
<!DOCTYPE html>
<html>
<head>
    <title>Login</title>
</head>
<body>
    <form method="post" action="Login.aspx">
        <input type="text" name="uid" placeholder="User" />
        <input type="password" name="pwd" placeholder="Password" />
        <input type="number" name="expires" placeholder="Days" />
        <input type="submit" value="Login" />
    </form>
</body>
</html>
