// Shared by the apps' host pages: the full-screen document viewer (MediaViewerJs.OpenAsync) and
// report printing (minevoPrintHtml).
(function () {
    var shareRef = null, url = null, name = null;

    function close() {
        var v = document.getElementById('minevo-viewer');
        if (v) v.remove();
        if (url) URL.revokeObjectURL(url);
        url = null;
    }

    function download() {
        var a = document.createElement('a');
        a.href = url; a.download = name || 'مستند.pdf';
        document.body.appendChild(a); a.click(); a.remove();
    }

    // The layout's ShareLastOpened writes the last opened bytes to a file and hands it to the
    // phone's share sheet (save / print); without a bound layout the browser downloads the file.
    function share() {
        if (shareRef) shareRef.invokeMethodAsync('ShareLastOpened').catch(download);
        else download();
    }

    window.MinevoMediaViewer = {
        bindNativeShare: function (ref) { shareRef = ref; },
        open: function (bytes, fileName, mime) {
            close();
            name = fileName;
            mime = mime || 'application/octet-stream';
            if (mime === 'application/octet-stream' && /\.pdf$/i.test(fileName || '')) mime = 'application/pdf';
            url = URL.createObjectURL(new Blob([bytes], { type: mime }));
            var v = document.createElement('div');
            v.id = 'minevo-viewer'; v.className = 'minevo-viewer'; v.dir = 'rtl';
            var bar = document.createElement('div'); bar.className = 'bar';
            var x = document.createElement('button'); x.type = 'button'; x.className = 'minevo-btn ghost sm'; x.textContent = '✕ إغلاق'; x.onclick = close;
            var t = document.createElement('strong'); t.textContent = fileName || '';
            var s = document.createElement('button'); s.type = 'button'; s.className = 'minevo-btn sm'; s.textContent = 'تنزيل / طباعة'; s.onclick = share;
            bar.append(x, t, s);
            var body = document.createElement(mime.indexOf('image/') === 0 ? 'img' : 'iframe');
            body.className = 'doc'; body.src = url; body.title = fileName || '';
            v.append(bar, body);
            document.body.appendChild(v);
        }
    };

    // Prints a complete HTML document (a report) from a hidden frame; the print dialog is the
    // user's way to a PDF.
    window.minevoPrintHtml = function (html) {
        var f = document.createElement('iframe');
        f.style.cssText = 'position:fixed;width:0;height:0;border:0;visibility:hidden';
        f.onload = function () {
            f.contentWindow.focus();
            f.contentWindow.print();
            setTimeout(function () { f.remove(); }, 1000);
        };
        f.srcdoc = html;
        document.body.appendChild(f);
    };
})();
