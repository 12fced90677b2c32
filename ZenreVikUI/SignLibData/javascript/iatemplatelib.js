// Template page functions called by signlib (ZennoLix.Sign.Manager.Render). Editable elements carry
// data-ia-type (text|playloop|logo) and optional data-ia-group, data-ia-movable, data-ia-filter,
// data-ia-wrap; a group's custom text style is kept in data-ia-style ("font,size,#rrggbb").
// Themes are listed in the body's data-ia-themes; the current one is its data-ia-theme and class.
function ia_editables() {
    return Array.prototype.filter.call(document.querySelectorAll('[data-ia-type]'), function (e) { return e.id; });
}
function ia_group(g) {
    return ia_editables().filter(function (e) { return (e.getAttribute('data-ia-group') || '') === g; });
}
function ia_initialtheme() {
    var b = document.body;
    if (!b.getAttribute('data-ia-theme')) b.setAttribute('data-ia-theme', (b.getAttribute('data-ia-themes') || '').split(/[ ,\t]/)[0] || '');
}
function ia_getalltheme() { return document.body.getAttribute('data-ia-themes') || ''; }
function ia_getcurrenttheme() { return document.body.getAttribute('data-ia-theme') || ''; }
function ia_switch_theme(name) {
    var b = document.body, old = b.getAttribute('data-ia-theme');
    if (old) b.classList.remove(old);
    if (name) b.classList.add(name);
    b.setAttribute('data-ia-theme', name);
}
function ia_getEditableElementTypeString() {
    return ia_editables().map(function (e) { return e.id + ':' + e.getAttribute('data-ia-type'); }).join(',');
}
function ia_getMultiElementInfo(ids) {
    return JSON.stringify(ids.map(function (id) { return document.getElementById(id); }).filter(function (e) { return e; }).map(function (e) {
        var f = e.getAttribute('data-ia-filter');
        return {
            id: e.id, zIndex: parseInt(e.style.zIndex || '0', 10), groupname: e.getAttribute('data-ia-group') || '',
            enableChangePos: e.getAttribute('data-ia-movable') === 'true', contentFilter: f ? f.split(',') : []
        };
    }));
}
function ia_pos(id) {
    var e = document.getElementById(id);
    if (!e) return null;
    var r = e.getBoundingClientRect(), b = document.body.getBoundingClientRect();
    return { id: id, left: Math.round(r.left - b.left), top: Math.round(r.top - b.top), width: Math.round(r.width), height: Math.round(r.height) };
}
function ia_getAbsolutePos(id) { return JSON.stringify(ia_pos(id)); }
function ia_getMultiAbsolutePos(ids) { return JSON.stringify(ids.map(ia_pos).filter(function (p) { return p; })); }
function ia_getgroup(id) { var e = document.getElementById(id); return e ? (e.getAttribute('data-ia-group') || '') : undefined; }
function ia_setgroup(id, g) { var e = document.getElementById(id); if (e) e.setAttribute('data-ia-group', g); }
function ia_isWrapEnable(id) { var e = document.getElementById(id); return !!e && e.getAttribute('data-ia-wrap') === 'true'; }
function ia_gettextstyle(g) {
    var e = ia_group(g)[0];
    if (!e) return undefined;
    if (e.getAttribute('data-ia-style')) return e.getAttribute('data-ia-style');
    var s = window.getComputedStyle(e), c = s.color.match(/\d+/g) || [0, 0, 0];
    var hex = '#' + c.slice(0, 3).map(function (v) { return ('0' + parseInt(v, 10).toString(16)).slice(-2); }).join('');
    return s.fontFamily + ',' + parseFloat(s.fontSize) + ',' + hex;
}
function ia_settextstyle(g, font, size, color) {
    ia_group(g).forEach(function (e) {
        if (!e.hasAttribute('data-ia-orgstyle')) e.setAttribute('data-ia-orgstyle', e.getAttribute('style') || '');
        e.setAttribute('data-ia-style', font + ',' + size + ',' + color);
        e.style.fontFamily = font; e.style.fontSize = size + 'px'; e.style.color = color;
    });
}
function ia_isgroupstyleexist(g) { return ia_group(g).some(function (e) { return e.hasAttribute('data-ia-style'); }); }
function ia_removegroupstyle(g) {
    ia_group(g).forEach(function (e) {
        if (e.hasAttribute('data-ia-orgstyle')) { e.setAttribute('style', e.getAttribute('data-ia-orgstyle')); e.removeAttribute('data-ia-orgstyle'); }
        e.removeAttribute('data-ia-style');
    });
}
function ia_settext(id, text) {
    var e = document.getElementById(id);
    if (!e) return false;
    var d = document.createElement('div');
    d.textContent = text;
    e.innerHTML = d.innerHTML.replace(/\r?\n/g, '<br>');
    return true;
}
function ia_setimage(id, url, color) {
    var e = document.getElementById(id);
    if (!e) return false;
    e.style.backgroundImage = url ? "url('" + url + "')" : '';
    e.style.backgroundSize = url ? '100% 100%' : '';
    e.style.backgroundColor = color || '';
    return true;
}
