"""Stand-in for the mail server (smtp.qq.com) for WxHelper's tests and example: plain SMTP on 127.0.0.1:25.

Usage: python3 stubs/smtp_server.py MAILDIR
Takes EHLO/HELO, MAIL, RCPT (any parameters, such as NOTIFY), DATA, RSET, NOOP and QUIT, asks for no login,
and writes each mail it receives to MAILDIR/<n>.eml: the envelope as X-Envelope-From and X-Envelope-To lines,
then the message as sent (dot-stuffing undone).
"""
import itertools
import os
import socketserver
import sys

MAILDIR = sys.argv[1]
counter = itertools.count(1)


class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        try:
            self.session()
        except ConnectionError:  # a port probe that hangs up at once
            pass

    def session(self):
        self.reply("220 smtp stand-in ready")
        sender, rcpts = None, []
        for raw in self.rfile:
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            verb = line[:4].upper()
            if verb == "EHLO":
                self.wfile.write(b"250-smtp stand-in\r\n250-8BITMIME\r\n250-SMTPUTF8\r\n250 DSN\r\n")
            elif verb == "HELO":
                self.reply("250 smtp stand-in")
            elif verb == "MAIL" and line[5:10].upper() == "FROM:":
                sender, rcpts = line[10:].split()[0] if line[10:].split() else "<>", []
                self.reply("250 OK")
            elif verb == "RCPT" and line[5:8].upper() == "TO:":
                if sender is None:
                    self.reply("503 MAIL first")
                    continue
                rcpts.append(line[8:].split()[0])
                self.reply("250 OK")
            elif verb == "DATA":
                if not rcpts:
                    self.reply("503 RCPT first")
                    continue
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                body = []
                for data in self.rfile:
                    if data in (b".\r\n", b".\n"):
                        break
                    body.append(data[1:] if data.startswith(b".") else data)
                head = f"X-Envelope-From: {sender}\r\nX-Envelope-To: {', '.join(rcpts)}\r\n".encode()
                path = os.path.join(MAILDIR, f"{next(counter)}.eml")
                with open(path + ".part", "wb") as f:
                    f.write(head + b"".join(body))
                os.replace(path + ".part", path)
                sender, rcpts = None, []
                self.reply("250 OK queued")
            elif verb == "RSET":
                sender, rcpts = None, []
                self.reply("250 OK")
            elif verb == "NOOP":
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("502 Command not implemented")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    os.makedirs(MAILDIR, exist_ok=True)
    with Server(("127.0.0.1", 25), Session) as server:
        server.serve_forever()
