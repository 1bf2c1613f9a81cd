// Stand-in for the workspace's own Node server (the real workspace is outside code that can't be had
// here): serves index.html and the files beside it on 127.0.0.1:PORT.
const http = require('http');
const fs = require('fs');
const path = require('path');

const root = path.join(__dirname, '..');
http.createServer((req, res) => {
  const rel = decodeURIComponent(req.url.split('?')[0]);
  const file = path.join(root, rel === '/' ? 'index.html' : rel);
  if (!file.startsWith(root + path.sep)) { res.writeHead(403); res.end(); return; }
  fs.readFile(file, (err, data) => {
    if (err) { res.writeHead(404); res.end('not found'); return; }
    res.writeHead(200, { 'Content-Type': file.endsWith('.html') ? 'text/html; charset=utf-8' : 'application/octet-stream' });
    res.end(data);
  });
}).listen(Number(process.env.PORT), '127.0.0.1', () => console.log(`workspace listening on 127.0.0.1:${process.env.PORT}`));
