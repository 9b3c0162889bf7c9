// Client functions of the admin page (adminvg.aspx).

// The warning sign shows a refused login; its click clears it once the user agrees.
function warningclient() {
    return confirm("The last login was refused. Clear this warning?");
}

// Keeps Enter on the image buttons from posting the form.
function IgnoreEnterKey() {
    var e = window.event;
    if (e && e.keyCode == 13) {
        e.preventDefault();
    }
}

// While nobody is logged in the page asks for the login; user name and password are posted through
// HiddenCheckfunction as "user;password", which loginfunc checks against the PBX.
function askforlogin() {
    if (document.getElementById("loginbox")) {
        return;
    }
    var box = document.createElement("div");
    box.id = "loginbox";
    box.className = "loginbox";
    box.innerHTML = "User name <input id='loginuser' type='text' /> Password <input id='loginpassword' type='password' /> <input type='button' value='Login' />";
    // Outside the form, so that Enter does not submit it and the boxes are not posted themselves.
    document.body.appendChild(box);
    box.lastChild.onclick = sendlogin;
    document.getElementById("loginpassword").onkeydown = function (e) {
        if (e.keyCode == 13) {
            sendlogin();
        }
    };
    document.getElementById("loginuser").focus();
}

function sendlogin() {
    var check = document.getElementById("HiddenCheckfunction");
    check.value = document.getElementById("loginuser").value + ";" + document.getElementById("loginpassword").value;
    document.body.removeChild(document.getElementById("loginbox"));
    __doPostBack(check.name, "");
}
