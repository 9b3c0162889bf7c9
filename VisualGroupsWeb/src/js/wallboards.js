// Client of the wallboard page (wallboardvg.aspx): getdata() fetches the figures through the page
// method getwallboarddata and shows them with their warning colours; buttonclick() lets Enter in
// the login fields press the login button.

var wallboardcolours = { "0": "#2e7d32", "1": "#f9a825", "2": "#c62828" };

function getdata() {
    var wallboardid = parseInt(new URLSearchParams(window.location.search).get("wallboardid"), 10) || 0;
    PageMethods.getwallboarddata(wallboardid, showdata, function (error) {
        PageMethods.log_to_file("getwallboarddata failed: " + error.get_message(), 0);
        setTimeout(getdata, 5000);
    });
}

function showdata(result) {
    var data;
    try {
        data = JSON.parse(result);
    } catch (e) {
        PageMethods.log_to_file("no wallboard data: " + result, 0);
        setTimeout(getdata, 5000);
        return;
    }
    // text, value, warning level of each tile
    var tiles = [
        [data.blocktext1, data.longestwaiting, -1],
        [data.blocktext2, data.servicelevel, data.sele_war],
        [data.blocktext3, data.avwaitingtime, data.avwati_war],
        [data.blocktext4, data.waiting, data.waiting_war],
        [data.blocktext5, data.busy, data.agentsbusy_war],
        [data.blocktext6, data.avspeakingtime, -1],
        [data.blocktext7, data.missed, data.missed_war],
        [data.blocktext8, data.answered, -1],
        [data.blocktext9, parseInt(data.answered, 10) + parseInt(data.missed, 10), -1],
        [data.blocktext10, data.available, data.agav_war]
    ];
    var html = "<table><tr><th colspan='2'>" + data.blocktext12 + "</th></tr>";
    for (var i = 0; i < tiles.length; i++) {
        var colour = wallboardcolours[tiles[i][2]];
        html += "<tr" + (colour ? " style='background-color:" + colour + "'" : "") + "><td>" + tiles[i][0] + "</td><td>" + tiles[i][1] + "</td></tr>";
    }
    html += "</table>";
    // the pane of the wallboard type (0 standard, 1 direct call, 2 columns) gets title and figures
    if (data.wallboardtype == "1") {
        document.getElementById("current_time").textContent = data.displayname + " " + new Date().toLocaleTimeString();
        document.getElementById("ivrdata_003").innerHTML = html;
    } else if (data.wallboardtype == "2") {
        var figures = document.getElementById("wallboardfigures");
        if (!figures) {
            figures = document.createElement("div");
            figures.id = "wallboardfigures";
            document.getElementById("Wallboardcontent2").appendChild(figures);
        }
        figures.innerHTML = "<div class='title_style'>" + data.displayname + "</div>" + html;
    } else {
        document.getElementById("whole_wallboard_table").textContent = data.displayname;
        document.getElementById("WALLBOARD_time").textContent = new Date().toLocaleTimeString();
        document.getElementById("DirectoryPresentwithcallswallboard").innerHTML = html;
    }
    document.getElementById("Wallboardcontent").classList.remove("unseen");
    setTimeout(getdata, (parseInt(data.refreshinseconds, 10) || 5) * 1000);
}

function buttonclick(id) {
    var e = window.event;
    if (e && e.keyCode == 13) {
        e.preventDefault();
        document.getElementById(id).click();
    }
}
