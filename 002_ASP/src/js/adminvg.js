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
