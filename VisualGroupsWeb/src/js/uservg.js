// Client of the agent page (uservg.aspx, also queues.aspx): the handlers the server-built markup
// calls. Each writes the hidden fields Page_Load reads (HiddenFieldfunction, subfuncinfo, wheel,
// HiddenField100/101, HiddenFieldAfterCall) and posts the page through the hidden Button1, an
// asynchronous postback, so Page_Load redraws the screen. The category question of the last call
// comes from the page methods checkcategory / insertcategory / updateaftercalltime.

// A field by its server ID; inside a master page its client id ends in "_" + ID.
function vgfield(name) {
    var el = document.getElementById(name);
    if (el) return el;
    var all = document.getElementsByTagName("*");
    for (var i = 0; i < all.length; i++)
        if (all[i].id && all[i].id.slice(-(name.length + 1)) == "_" + name) return all[i];
    return null;
}

function vgget(name) {
    var f = vgfield(name);
    return f ? f.value : "";
}

function vgset(name, value) {
    var f = vgfield(name);
    if (f) f.value = value;
}

function vgclass(el, cls, on) {
    if (!el) return;
    var list = (" " + el.className + " ").replace(" " + cls + " ", " ");
    el.className = (on ? list + cls : list).replace(/^\s+|\s+$/g, "");
}

// Posts the hidden fields; Page_Load rebuilds UpdatePanel1 from them.
function vgrefresh() {
    var b = vgfield("Button1");
    if (b) b.click();
    else document.forms[0].submit();
}

// Tab click: the function number selects the screen; a new tab starts at its first page.
function func(n) {
    vgset("HiddenFieldfunction", n);
    vgset("wheel", "");
    vgset("wheelsum", "");
    vgset("Voorkeurchoice", "");
    vgrefresh();
    return false;
}

// Tab hover: light the underline panel; HiddenField100/101 keep it lit across refreshes.
function divcolor(id, mode) {
    var el = vgfield(id);
    if (mode == 0) {
        vgset("HiddenField100", "1");
        vgset("HiddenField101", id);
        if (el && (" " + el.className + " ").indexOf(" backcolorgreenfocus ") < 0) {
            el.vghover = true;
            vgclass(el, "backcolorgreenfocus", true);
        }
    } else {
        vgset("HiddenField100", "");
        vgset("HiddenField101", "");
        if (el && el.vghover) {
            el.vghover = false;
            vgclass(el, "backcolorgreenfocus", false);
        }
    }
    return true;
}

// Wrap-up buttons hover: HiddenFieldAfterCall names the button the server draws highlighted.
function divcoloraftercall(id, mode, running) {
    var cls = (id == "Aftercallstop") ? "aftercallredcolor" : "aftercallbluecolor";
    vgset("HiddenFieldAfterCall", mode == 0 ? id : "");
    vgclass(vgfield(id), cls, mode == 0);
    return true;
}

// Wrap-up time: -1 stops it, 1 and 2 add time (svg_sp_updateuseraftercalltime); then redraw.
function update_wraptime(n) {
    var userid = vgget("HiddenField0D");
    if (userid.length > 0 && typeof PageMethods != "undefined")
        PageMethods.updateaftercalltime(n, userid, false, vgrefresh);
    return false;
}

// Scroll arrows (and the mouse wheel where wheelenable allows it): 1 up, 2 down.
function scrollfunc(n) {
    vgset("wheel", n);
    vgrefresh();
    return false;
}

function vgwheel(ev) {
    var allowed = vgget("wheelenable");
    if (ev.deltaY < 0 && (allowed == "1" || allowed == "3")) scrollfunc(1);
    if (ev.deltaY > 0 && (allowed == "2" || allowed == "3")) scrollfunc(2);
}

if (window.addEventListener) window.addEventListener("wheel", vgwheel);

// Preference rows: code 1000-5000 opens that setting for the queue (0 = all queues).
function subfunc(code, campaignid, value) {
    vgset("HiddenFieldfunction", code);
    vgset("subfuncinfo", campaignid);
    vgset("wheel", "");
    vgset("wheelsum1", "");
    vgrefresh();
    return false;
}

// A waiting caller was clicked: the row's own postback (link_Click) takes the call.
function autoa(callid) {
    return true;
}

// A call-back proposal was clicked: dial the number, the row's postback takes the call.
function krijgen(phone, callid) {
    bellen(phone);
    return true;
}

// Call a number back through the system's telephony handler.
function bellen(number) {
    if (number && number.length > 0) window.location.href = "tel:" + encodeURIComponent(number);
    return true;
}

// Category question of the last call, parsed from the page methods' answer: entries
// <letter><id> <length> <text>: H header, I category, F save text, T default category and
// wrap-up seconds, N wrap-up mode, seconds and text; "0 ..." means no question.
function checkcatstartup() {
    var userid = vgget("HiddenField0D");
    if (userid.length > 0 && typeof PageMethods != "undefined")
        PageMethods.checkcategory(userid, showcategory);
}

function showcategory(answer) {
    var overlay = vgfield("catoverlay");
    var list = vgfield("categorylist");
    if (!overlay) return;
    if (!list) {
        // an empty RadioButtonList renders nothing: the radios get their own place before Save
        list = document.createElement("div");
        list.id = "categorylist";
        vgfield("catfooter").parentNode.insertBefore(list, vgfield("catfooter"));
    }
    if (!answer || answer.charAt(0) == "0") {
        vgclass(overlay, "unseen", true);
        return;
    }
    var html = "", defcat = "", mode = "0", i = 0;
    while (i < answer.length) {
        var sp1 = answer.indexOf(" ", i), sp2 = answer.indexOf(" ", sp1 + 1);
        if (sp1 < 0 || sp2 < 0) break;
        var kind = answer.charAt(i), id = answer.substring(i + 1, sp1);
        var len = parseInt(answer.substring(sp1 + 1, sp2), 10);
        var text = answer.substr(sp2 + 1, len);
        i = sp2 + 1 + len;
        if (kind == "H") {
            vgfield("agrecid").innerHTML = id;
            vgfield("cattext").innerHTML = text;
        }
        if (kind == "I")
            html += '<label><input type="radio" name="vgcategory" value="' + id + '" />' + text + "</label><br />";
        if (kind == "F") vgfield("catbut").value = text;
        if (kind == "T") defcat = text.split(" ")[0];
        if (kind == "N") {
            var n = text.split(" ");
            mode = n[0];
            vgfield("cattext2").innerHTML = " " + n[1] + " s";
        }
    }
    list.innerHTML = html;
    vgfield("defcat").innerHTML = defcat;
    var radios = list.getElementsByTagName("input");
    for (var r = 0; r < radios.length; r++)
        if (radios[r].value == defcat) radios[r].checked = true;
    vgclass(vgfield("catfooter2"), "unseen", mode == "0");
    vgclass(vgfield("ReworkplusplusCat"), "unseen", mode != "2");
    vgclass(vgfield("ReworkplusCat"), "unseen", mode != "2");
    vgclass(overlay, "unseen", false);
}

// Save button: stores the chosen category (insertcategory) and shows the next question, if any.
function catsave() {
    var radios = vgfield("categorylist").getElementsByTagName("input");
    for (var r = 0; r < radios.length; r++)
        if (radios[r].checked)
            PageMethods.insertcategory(parseInt(vgfield("agrecid").innerHTML, 10), parseInt(radios[r].value, 10), vgget("HiddenField0D"), showcategory);
    return false;
}

// ++ / + in the question: more wrap-up time; the answer "1:<seconds>" gives the time left.
function catrework(n) {
    PageMethods.updateaftercalltime(n, vgget("HiddenField0D"), true, function (answer) {
        if (answer.charAt(0) == "1") vgfield("catincr").innerHTML = " " + Math.round(parseFloat(answer.substring(2))) + " s";
    });
    return false;
}
