// Shared by the views: posts a form or values to a JSON action and hands back its answer, and shows rows in a table.

// The anti-forgery token of the page, when it has one.
function token() {
    var t = document.querySelector('input[name=__RequestVerificationToken]');
    return t ? t.value : null;
}

// POST: datos is a form element or an object of values; the answer is the action's JSON.
function enviar(url, datos) {
    var body = new FormData(datos instanceof HTMLFormElement ? datos : undefined);
    if (!(datos instanceof HTMLFormElement)) {
        for (var k in datos || {}) {
            var v = datos[k];
            [].concat(v).forEach(function (x) { body.append(k, x === null || x === undefined ? '' : x); });
        }
    }
    if (!body.has('__RequestVerificationToken') && token()) body.append('__RequestVerificationToken', token());
    return fetch(url, { method: 'POST', body: body, credentials: 'same-origin' }).then(function (r) { return r.json(); });
}

// GET with query values; the answer is the action's JSON.
function consultar(url, datos) {
    var q = new URLSearchParams(datos || {}).toString();
    return fetch(url + (q ? (url.indexOf('?') < 0 ? '?' : '&') + q : ''), { credentials: 'same-origin' })
        .then(function (r) { return r.json(); });
}

// A value as text: MVC's "/Date(ms)/" becomes yyyy-mm-dd.
function texto(v) {
    var m = /^\/Date\((-?\d+)\)\/$/.exec(v);
    if (m) return new Date(+m[1]).toISOString().substring(0, 10);
    return v === null || v === undefined ? '' : String(v);
}

// Fills the table element (or its id) with one row per object, columns taken from the first object.
// With no objects its one "Sin datos" row goes in the head, so the table has no body to add links to.
function tabla(el, filas) {
    el = typeof el === 'string' ? document.getElementById(el) : el;
    filas = [].concat(filas || []);
    el.innerHTML = '';
    if (!filas.length) { el.createTHead().insertRow().insertCell().textContent = 'Sin datos'; return; }
    var campos = Object.keys(filas[0]);
    var encabezado = el.createTHead().insertRow();
    campos.forEach(function (c) { encabezado.appendChild(document.createElement('th')).textContent = c; });
    var tb = el.createTBody();
    filas.forEach(function (f) {
        var tr = tb.insertRow();
        campos.forEach(function (c) { tr.insertCell().textContent = texto(f[c]); });
    });
}
