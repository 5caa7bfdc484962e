// The S3 server of the storage tests: the npm package s3rver on an inner loopback port, behind a
// front on the given port that decodes "aws-chunked" bodies (the AWS SDK sends streamed uploads so,
// and s3rver would store the chunk framing as content).
// Usage: node server.js <data directory> <port> <bucket>...
const http = require('http');
const S3rver = require('s3rver');

const [directory, port, ...buckets] = process.argv.slice(2);
const inner = new S3rver({
  directory,
  address: '127.0.0.1',
  port: 0,
  silent: true,
  allowMismatchedSignatures: true,
  configureBuckets: buckets.map(name => ({ name, configs: [] })),
});

function decodeChunks(body) {
  const parts = [];
  let at = 0;
  for (;;) {
    const lineEnd = body.indexOf('\r\n', at);
    const size = parseInt(body.slice(at, lineEnd).toString().split(';')[0], 16);
    if (!size) return Buffer.concat(parts);
    parts.push(body.slice(lineEnd + 2, lineEnd + 2 + size));
    at = lineEnd + 2 + size + 2;
  }
}

inner.run().then(({ port: innerPort }) => {
  http.createServer((req, res) => {
    const parts = [];
    req.on('data', part => parts.push(part));
    req.on('end', () => {
      let body = Buffer.concat(parts);
      const headers = { ...req.headers };
      if ((headers['x-amz-content-sha256'] || '').startsWith('STREAMING-')) {
        body = decodeChunks(body);
        headers['content-encoding'] = (headers['content-encoding'] || '').replace(/aws-chunked,?/, '');
        if (!headers['content-encoding']) delete headers['content-encoding'];
      }
      headers['content-length'] = body.length;
      const forward = http.request({ host: '127.0.0.1', port: innerPort, method: req.method, path: req.url, headers }, answer => {
        res.writeHead(answer.statusCode, answer.headers);
        answer.pipe(res);
      });
      forward.on('error', () => { res.statusCode = 502; res.end(); });
      forward.end(body);
    });
  }).listen(Number(port), '127.0.0.1');
});
