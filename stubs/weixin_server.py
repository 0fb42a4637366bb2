"""Stand-in for the enterprise WeChat (WeChat Work) server, for WxHelper's tests and example.

Usage: python3 weixin_server.py STATEDIR  (as root). Makes a throw-away self-signed certificate for
qyapi.weixin.qq.com and open.weixin.qq.com in STATEDIR (weixin.crt, weixin.key) and serves HTTPS on
127.0.0.1:443. State is in memory, fresh at each start; the corp (corp id, contacts secret, apps,
departments, suite) comes from corp.json next to this file.

Served as the real server does, under /cgi-bin/: gettoken; user/ create update get delete batchdelete
simplelist list authsucc getuserinfo; invite/send; tag/ create update delete get addtagusers deltagusers
list; menu/ create get delete; message/send; media/upload; batch/ syncuser replaceuser replaceparty
inviteuser getresult; get_jsapi_ticket; ticket/get; service/ get_suite_token get_pre_auth_code
get_permanent_code. Replies are JSON with errcode/errmsg. Codes chosen where the real API leaves room:
a missing field gives its 41xxx code; bad JSON 47001; empty body 44002; wrong HTTP method 43001/43002;
an unknown jobid or other bad parameter 40035; no valid receiver at all (message/send, invite/send,
tag members, batchdelete) 40031; suite_access_token missing 41001, unknown 40082, expired 42009; bad
suite_id 40013, suite_secret 40001, suite_ticket 40085; bad pre_auth_code 40077 (expired 42007); bad
auth_code 40078. Any corp token may call any path (app and contacts tokens are not told apart).
CSV batch rows: a column that is absent or an empty cell leaves that field as it is.

Stand-in-only paths (what a person, or the server itself, does elsewhere):
  GET /connect/oauth2/authorize?appid=CORPID&redirect_uri=ESCAPED&response_type=code&scope=..&state=..
      &userid=USERID  the member USERID signs in: 302 to redirect_uri with code=..&state=.. appended
  GET /stub/install?pre_auth_code=CODE  the admin approves a suite install -> {"auth_code": ..}
  GET /stub/messages?touser=USERID  -> {"messages": [bodies]} sent to USERID by message/send, in order
      (without touser: {"messages": {userid: [bodies]}})
  GET /stub/callback?agentid=AGENTID&echostr=TEXT  URL check -> {msg_signature,timestamp,nonce,echostr}
  GET /stub/callback?agentid=AGENTID&msgtype=text&from=USERID&content=TEXT
  GET /stub/callback?agentid=AGENTID&msgtype=event&from=USERID&event=click&eventkey=KEY
      -> {msg_signature,timestamp,nonce,xml}: the body the server would POST to the app's callback URL,
         encrypted and signed with that app's token and encoding_aes_key (AES-256-CBC via `openssl enc`).
"""
import base64, csv, hashlib, io, itertools, json, os, re, secrets, ssl, struct, subprocess, sys, threading, time
import traceback
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, urlsplit

CORP = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "corp.json"), encoding="utf-8"))
CORPID, SUITE = CORP["corpid"], CORP["suite"]
APPS = {str(a["agentid"]): a for a in CORP["apps"]}
SECRETS = {CORP["contacts_secret"]} | {a["secret"] for a in CORP["apps"]}
TTL = 7200
FIELDS = ("name", "department", "position", "mobile", "gender", "email", "weixinid", "extattr", "tel",
          "telephone", "alias", "address", "biz_mail", "order", "is_leader_in_dept", "english_name", "avatar")
CSV_USER = {"姓名": "name", "微信号": "weixinid", "手机号": "mobile", "邮箱": "email", "企业邮箱": "biz_mail",
            "职位": "position", "座机": "telephone", "别名": "alias", "地址": "address"}
MENU_TYPES = {"click", "view", "scancode_push", "scancode_waitmsg", "pic_sysphoto", "pic_photo_or_album",
              "pic_weixin", "location_select"}
USERID_RE = re.compile(r"^[^\W_][\w.@-]{0,63}$")

lock = threading.Lock()
tokens, suite_tokens, pre_codes, tickets = {}, {}, {}, {}   # token/code -> expiry; (kind, token) -> ticket
users, active, tags, menus, media, outbox, jobs, signin_codes, auth_codes = {}, set(), {}, {}, {}, {}, {}, {}, set()
depts = {d["id"]: dict(d) for d in CORP["departments"]}
msg_ids = itertools.count(1)


class Err(Exception):
    def __init__(self, code, msg, **extra):
        super().__init__(msg)
        self.reply = dict(errcode=code, errmsg=msg, **extra)


def ok(msg="ok", **data):
    return dict(errcode=0, errmsg=msg, **data)


def new_id(n=32):
    return secrets.token_urlsafe(n)


def ids(v):
    """A list given as JSON list or as "a|b" text."""
    v = v if isinstance(v, list) else [] if v is None else str(v).split("|")
    return [str(x).strip() for x in v if str(x).strip()]


def int_or(v, code, msg):
    try:
        return int(str(v).strip())
    except ValueError:
        raise Err(code, msg)


def obj(b, k):
    return b[k] if isinstance(b.get(k), dict) else {}


def json_body(raw, required=True):
    if not raw.strip():
        if required:
            raise Err(44002, "empty post data")
        return {}
    try:
        b = json.loads(raw.decode("utf-8"))
    except ValueError:
        b = None
    if not isinstance(b, dict):
        raise Err(47001, "data format error")
    return {k: v for k, v in b.items() if v is not None}


def check_token(q, table=tokens, name="access_token", codes=(41001, 40014, 42001)):
    tok = q.get(name, "")
    if not tok:
        raise Err(codes[0], name + " missing")
    if tok not in table:
        raise Err(codes[1], "invalid " + name)
    if table[tok] < time.time():
        raise Err(codes[2], name + " expired")


def issue(table, ttl=TTL):
    tok = new_id(48)
    table[tok] = time.time() + ttl
    return tok


# ---- members

def subtree(root):
    out, todo = [], [root]
    while todo:
        d = todo.pop()
        if d not in out:
            out.append(d)
            todo += [c for c, v in depts.items() if v["parentid"] == d]
    return out


def members_of(dept_ids):
    return [u for u, m in users.items() if set(dept_ids) & set(m["department"])]


def status_of(uid):
    return 2 if not users[uid]["_enabled"] else 1 if uid in active else 4


def public(uid):
    return dict({k: v for k, v in users[uid].items() if k[0] != "_"}, status=status_of(uid))


def save_user(b, create):
    uid = str(b.get("userid") or "").strip()
    if not uid:
        raise Err(41009, "missing userid")
    if create and not USERID_RE.match(uid):
        raise Err(40003, "invalid userid")
    if create and uid in users:
        raise Err(60102, "userid existed")
    if not create and uid not in users:
        raise Err(60111, "userid not found")
    if (create or "name" in b) and not 0 < len(str(b.get("name") or "").strip()) <= 64:
        raise Err(60112, "invalid name")
    if "department" in b:
        dl = b["department"] if isinstance(b["department"], list) else [b["department"]]
        b["department"] = [int_or(d, 60003, "department not found") for d in dl]
        if not b["department"] or any(d not in depts for d in b["department"]):
            raise Err(60003, "department not found")
    if "gender" in b and str(b["gender"]) not in ("0", "1", "2"):
        raise Err(60114, "invalid gender")
    if "enable" in b and str(b["enable"]) not in ("0", "1"):
        raise Err(40035, "invalid enable")
    m = users.setdefault(uid, {"userid": uid, "department": [1], "_enabled": True})
    m.update({k: str(v) if k == "gender" else v for k, v in b.items() if k in FIELDS})
    if "enable" in b:
        m["_enabled"] = str(b["enable"]) == "1"


def user_save(create):
    return lambda q, raw: save_user(json_body(raw), create) or ok("created" if create else "updated")


def delete_users(uids):
    for u in uids:
        del users[u]
        active.discard(u)
        for t in tags.values():
            t["users"] = [x for x in t["users"] if x != u]


def known_user(q):
    uid = q.get("userid", "")
    if not uid:
        raise Err(41009, "missing userid")
    if uid not in users:
        raise Err(60111, "userid not found")
    return uid


def user_get(q, raw):
    return ok(**public(known_user(q)))


def user_delete(q, raw):
    delete_users([known_user(q)])
    return ok("deleted")


def user_batchdelete(q, raw):
    lst = ids(json_body(raw).get("useridlist"))
    if not lst:
        raise Err(41009, "missing userid")
    if len(lst) > 200:
        raise Err(40032, "too many userids")
    bad = [u for u in lst if u not in users]
    if bad:
        raise Err(40031, "invalid userid list", invaliduser="|".join(bad))
    delete_users(set(lst))
    return ok("deleted")


def listed(q):
    d = int_or(q.get("department_id") or "x", 60003, "department not found")
    if d not in depts:
        raise Err(60003, "department not found")
    st = int_or(q.get("status") or 0, 40035, "invalid status")
    return [u for u in members_of(subtree(d) if q.get("fetch_child") == "1" else [d])
            if st == 0 or status_of(u) & st]


def user_simplelist(q, raw):
    return ok(userlist=[{"userid": u, "name": users[u].get("name", ""), "department": users[u]["department"]}
                        for u in listed(q)])


def user_list(q, raw):
    return ok(userlist=[public(u) for u in listed(q)])


def user_authsucc(q, raw):
    active.add(known_user(q))
    return ok()


def invite_send(q, raw):
    lst = ids(json_body(raw).get("touser"))
    if not lst:
        raise Err(41009, "missing userid")
    bad = {"invaliduser": "|".join(u for u in lst if u not in users)}
    if all(u not in users for u in lst):
        raise Err(40031, "invalid userid list", **bad)
    return ok(**bad) if bad["invaliduser"] else ok()


def user_getuserinfo(q, raw):
    code = q.get("code", "")
    if not code:
        raise Err(41008, "missing code")
    if code not in signin_codes:
        raise Err(40029, "invalid code")
    uid, at = signin_codes.pop(code)
    if at + 300 < time.time():
        raise Err(42003, "code expired")
    return ok(UserId=uid, DeviceId=secrets.token_hex(8))


def resolve(b):
    """Receivers of touser ("@all" = everyone), toparty (with sub-departments) and totag, plus the unknown ones."""
    touser, parties, tagl = ids(b.get("touser")), ids(b.get("toparty")), ids(b.get("totag"))
    bad = {"invaliduser": [u for u in touser if u not in users and u != "@all"],
           "invalidparty": [p for p in parties if not p.isdecimal() or int(p) not in depts],
           "invalidtag": [g for g in tagl if not g.isdecimal() or int(g) not in tags]}
    out = list(users) if "@all" in touser else [u for u in touser if u in users]
    scope = [int(p) for p in parties if p not in bad["invalidparty"]]
    for g in tagl:
        if g not in bad["invalidtag"]:
            out += tags[int(g)]["users"]
            scope += tags[int(g)]["parties"]
    out += members_of([d for p in scope for d in subtree(p)])
    return list(dict.fromkeys(out)), bad


# ---- tags

def tag_of(v):
    t = int_or(v if v not in (None, "") else "x", 40068, "invalid tagid")
    if t not in tags:
        raise Err(40068, "invalid tagid")
    return t


def tag_name(b, skip=None):
    name = str(b.get("tagname") or "").strip()
    if not name:
        raise Err(41018, "missing tagname")
    if len(name) > 32:
        raise Err(40072, "invalid tagname size")
    if any(t["tagname"] == name for i, t in tags.items() if i != skip):
        raise Err(40071, "tagname existed")
    return name


def tag_create(q, raw):
    b = json_body(raw)
    name = tag_name(b)
    if b.get("tagid") not in (None, ""):
        tid = int_or(b["tagid"], 40068, "invalid tagid")
        if tid < 1 or tid in tags:
            raise Err(40068, "invalid tagid")
    else:
        tid = max(tags, default=0) + 1
    tags[tid] = {"tagname": name, "users": [], "parties": []}
    return ok("created", tagid=tid)


def tag_update(q, raw):
    b = json_body(raw)
    tid = tag_of(b.get("tagid"))
    tags[tid]["tagname"] = tag_name(b, tid)
    return ok("updated")


def tag_delete(q, raw):
    del tags[tag_of(q.get("tagid"))]
    return ok("deleted")


def tag_get(q, raw):
    t = tags[tag_of(q.get("tagid"))]
    return ok(tagname=t["tagname"], userlist=[{"userid": u, "name": users[u].get("name", "")} for u in t["users"]],
              partylist=t["parties"])


def tag_members(add):
    def handler(q, raw):
        b = json_body(raw)
        t = tags[tag_of(b.get("tagid"))]
        us, ps = ids(b.get("userlist")), ids(b.get("partylist"))
        if not us and not ps:
            raise Err(40035, "userlist and partylist are both empty")
        bad_p = [p for p in ps if not p.isdecimal() or int(p) not in depts]
        good = {"users": [u for u in us if u in users], "parties": [int(p) for p in ps if p not in bad_p]}
        bad = {"invaliduser": "|".join(u for u in us if u not in users),
               "invalidparty": [int(p) if p.isdecimal() else p for p in bad_p]}
        bad = {k: v for k, v in bad.items() if v}
        if not good["users"] and not good["parties"]:
            raise Err(40031, "all users and parties invalid", **bad)
        for key, vals in good.items():
            if add:
                t[key] += [v for v in dict.fromkeys(vals) if v not in t[key]]
            else:
                t[key] = [v for v in t[key] if v not in vals]
        return ok("ok" if add else "deleted", **bad)
    return handler


def tag_list(q, raw):
    return ok(taglist=[{"tagid": i, "tagname": t["tagname"]} for i, t in tags.items()])


# ---- menus

def agent_of(v):
    a = str(v if v is not None else "").strip()
    if not a:
        raise Err(41011, "missing agentid")
    if a not in APPS:
        raise Err(40056, "invalid agentid")
    return a


def check_button(btn, sub):
    btn = btn if isinstance(btn, dict) else {}
    kids = btn.get("sub_button") or []
    if kids and sub:
        raise Err(40022, "invalid sub menu level")
    if kids:
        if not isinstance(kids, list) or len(kids) > 5:
            raise Err(40023, "invalid sub button size")
        for k in kids:
            check_button(k, True)
    elif btn.get("type") not in MENU_TYPES:
        raise Err(40024 if sub else 40017, "invalid button type")


def menu_create(q, raw):
    a = agent_of(q.get("agentid"))
    button = json_body(raw).get("button")
    if not isinstance(button, list) or not 1 <= len(button) <= 3:
        raise Err(40016, "invalid button size")
    for btn in button:
        check_button(btn, False)
    menus[a] = button
    return ok()


def menu_get(q, raw):
    a = agent_of(q.get("agentid"))
    if a not in menus:
        raise Err(46003, "menu no exist")
    return ok(button=menus[a])


def menu_delete(q, raw):
    menus.pop(agent_of(q.get("agentid")), None)
    return ok()


# ---- messages and media

def known_media(mid):
    if not mid:
        raise Err(41006, "missing media_id")
    if not isinstance(mid, str) or mid not in media:
        raise Err(40007, "invalid media_id")


def message_send(q, raw):
    b = json_body(raw)
    agent_of(b.get("agentid"))
    t = b.get("msgtype")
    if t == "text":
        content = str(obj(b, "text").get("content") or "")
        if not content:
            raise Err(44004, "empty content")
        if len(content.encode()) > 2048:
            raise Err(45002, "content size out of limit")
    elif t in ("image", "voice", "file", "video"):
        known_media(obj(b, t).get("media_id"))
    elif t in ("news", "mpnews"):
        arts = obj(b, t).get("articles")
        if not isinstance(arts, list) or not arts:
            raise Err(44003, "empty news data")
        if len(arts) > 8:
            raise Err(45008, "too many articles")
        for art in arts:
            art = art if isinstance(art, dict) else {}
            if not art.get("title"):
                raise Err(41016, "missing title")
            if t == "mpnews":
                known_media(art.get("thumb_media_id"))
                if not art.get("content"):
                    raise Err(44003, "empty content")
        if t == "news" and str(b.get("safe", "0")) == "1":
            raise Err(40074, "news can not be safe")
    else:
        raise Err(40008, "invalid message type")
    receivers, bad = resolve(b)
    bad = {k: "|".join(v) for k, v in bad.items() if v}
    if not receivers:
        raise Err(40031, "no valid receiver", **bad)
    for u in receivers:
        outbox.setdefault(u, []).append(b)
    return ok(**bad)


def media_upload(q, raw, ctype):
    kind = q.get("type", "")
    if kind not in ("image", "voice", "video", "file"):
        raise Err(40004, "invalid media type")
    if not ctype.lower().startswith("multipart/form-data"):
        raise Err(40092, "invalid upload: multipart/form-data expected")
    msg = BytesParser(policy=HTTP).parsebytes(b"Content-Type: " + ctype.encode() + b"\r\n\r\n" + raw)
    parts = [p for p in (msg.iter_parts() if msg.is_multipart() else [])
             if p.get_param("name", header="content-disposition") == "media" and p.get_filename()]
    if not parts:
        raise Err(41005, "missing media data: no file part named media")
    data = parts[0].get_payload(decode=True)
    if not data:
        raise Err(44001, "empty media data")
    mid = new_id()
    media[mid] = {"type": kind, "filename": parts[0].get_filename(), "data": data}
    return ok(type=kind, media_id=mid, created_at=str(int(time.time())))


# ---- batch jobs (they finish at once)

def csv_rows(b, need):
    known_media(b.get("media_id"))
    try:
        text = media[b["media_id"]]["data"].decode("utf-8-sig")
        rows = [[c.strip() for c in r] for r in csv.reader(io.StringIO(text)) if "".join(r).strip()]
    except (UnicodeDecodeError, csv.Error):
        raise Err(40092, "invalid csv file")
    if not rows or not set(need) <= set(rows[0]):
        raise Err(40092, "invalid csv file: header must name " + ",".join(need))
    return [dict(zip(rows[0], r + [""] * len(rows[0]))) for r in rows[1:]]


def new_job(kind, result):
    jid = new_id(24)
    jobs[jid] = {"type": kind, "result": result}
    return ok(jobid=jid)


def csv_user(r):
    b = {"userid": r["帐号"], **{f: r[c] for c, f in CSV_USER.items() if r.get(c)}}
    if r.get("所在部门"):
        b["department"] = r["所在部门"].split(",")
    if r.get("性别"):
        b["gender"] = {"男": "1", "女": "2"}.get(r["性别"], r["性别"])
    for col, f in (("排序", "order"), ("是否部门内领导", "is_leader_in_dept")):
        if r.get(col):
            b[f] = [int_or(x, 40035, "invalid %s" % f) for x in r[col].split(",")]
    if r.get("禁用"):
        b["enable"] = {"是": "0", "1": "0", "否": "1", "0": "1"}.get(r["禁用"], "?")
    return b


def batch_users(replace):
    def handler(q, raw):
        result, listed_ids = [], set()
        for r in csv_rows(json_body(raw), ["帐号"]):
            item = {"userid": r["帐号"], "errcode": 0, "errmsg": "ok"}
            result.append(item)
            try:
                if not USERID_RE.match(r["帐号"]):
                    raise Err(40003, "invalid userid")
                listed_ids.add(r["帐号"])
                save_user(csv_user(r), r["帐号"] not in users)
            except Err as e:
                item.update(e.reply)
        if replace:
            delete_users([u for u in list(users) if u not in listed_ids])
        return new_job("replace_user" if replace else "sync_user", result)
    return handler


def batch_replaceparty(q, raw):
    good, result = {}, []
    for r in csv_rows(json_body(raw), ["部门名称", "部门ID", "父部门ID"]):
        item = {"partyid": 0, "action": 1, "errcode": 0, "errmsg": "ok"}
        result.append(item)
        try:
            pid = int_or(r["部门ID"], 60123, "invalid party id")
            item.update(partyid=pid, action=2 if pid in depts else 1)
            parent = int_or(r["父部门ID"], 60124, "invalid parent party id")
            order = int_or(r.get("排序") or 0, 40035, "invalid order")
            if pid < 1 or pid in good:
                raise Err(60123, "invalid party id")
            if (pid == 1) != (parent == 0):
                raise Err(60124, "invalid parent party id")
            if not 0 < len(r["部门名称"]) <= 32:
                raise Err(60001, "invalid party name size")
            good[pid] = {"id": pid, "name": r["部门名称"], "parentid": parent, "order": order}
        except Err as e:
            item.update(e.reply)
    while True:                             # drop rows whose parent is missing or that form a loop
        bad = {}
        for pid, d in good.items():
            seen, p = {pid}, d["parentid"]
            while p not in (0, 1) and p in good and p not in seen:
                seen.add(p)
                p = good[p]["parentid"]
            if p not in (0, 1):
                bad[pid] = {"errcode": 60124, "errmsg": "invalid parent party id"} if p not in good else \
                    {"errcode": 60010, "errmsg": "party loop"}
        if not bad:
            break
        for item in result:
            if item["partyid"] in bad and not item["errcode"]:
                item.update(bad[item["partyid"]])
                del good[item["partyid"]]
    for d in [d for d in depts if d != 1 and d not in good]:
        del depts[d]
        result.append({"partyid": d, "action": 3, "errcode": 0, "errmsg": "ok"})
    depts.update(good)
    for m in users.values():
        m["department"] = [d for d in m["department"] if d in depts] or [1]
    for t in tags.values():
        t["parties"] = [d for d in t["parties"] if d in depts]
    return new_job("replace_party", result)


def batch_inviteuser(q, raw):
    b = json_body(raw)
    if not any(ids(b.get(k)) for k in ("touser", "toparty", "totag")):
        raise Err(40035, "touser, toparty and totag are all empty")
    receivers, bad = resolve(b)
    return new_job("invite_user", [{"userid": u, "errcode": 0, "errmsg": "ok", "invitetype": 1} for u in receivers] +
                   [{"userid": u, "errcode": 60111, "errmsg": "userid not found", "invitetype": 0}
                    for u in bad["invaliduser"]])


def batch_getresult(q, raw):
    job = jobs.get(q.get("jobid", ""))
    if not job:
        raise Err(40035, "invalid jobid")
    return ok(status=3, type=job["type"], total=len(job["result"]), percentage=100, remaintime=0,
              result=job["result"])


# ---- tokens, tickets and the suite

def gettoken(q, raw):
    if not q.get("corpid"):
        raise Err(41002, "missing corpid")
    if not q.get("corpsecret"):
        raise Err(41004, "missing corpsecret")
    if q["corpid"] != CORPID:
        raise Err(40013, "invalid corpid")
    if q["corpsecret"] not in SECRETS:
        raise Err(40001, "invalid credential")
    return ok(access_token=issue(tokens), expires_in=TTL)


def get_jsapi_ticket(q, raw):
    return ok(ticket=tickets.setdefault(("jsapi", q["access_token"]), new_id()), expires_in=TTL)


def ticket_get(q, raw):
    if q.get("type") != "contact":
        raise Err(40035, "invalid ticket type")
    tok = q["access_token"]
    return ok(group_id=tickets.setdefault(("group", tok), secrets.token_hex(8)),
              ticket=tickets.setdefault(("contact", tok), new_id()), expires_in=TTL)


def get_suite_token(q, raw):
    b = json_body(raw)
    for key, code in (("suite_id", 40013), ("suite_secret", 40001), ("suite_ticket", 40085)):
        if b.get(key) != SUITE[key]:
            raise Err(code, "invalid " + key)
    return ok(suite_access_token=issue(suite_tokens), expires_in=TTL)


def suite_call(q, raw, required):
    check_token(q, suite_tokens, "suite_access_token", (41001, 40082, 42009))
    b = json_body(raw, required)
    if "suite_id" in b and b["suite_id"] != SUITE["suite_id"]:
        raise Err(40013, "invalid suite_id")
    return b


def get_pre_auth_code(q, raw):
    suite_call(q, raw, False)
    return ok(pre_auth_code=issue(pre_codes, 1200), expires_in=1200)


def get_permanent_code(q, raw):
    b = suite_call(q, raw, True)
    if str(b.get("auth_code")) not in auth_codes:
        raise Err(40078, "invalid auth_code")
    auth_codes.discard(b["auth_code"])
    return ok(access_token=issue(tokens), expires_in=TTL, permanent_code=new_id(),
              auth_corp_info={"corpid": CORPID, "corp_name": depts[1]["name"]})


# ---- stand-in-only paths

def authorize(q):
    if q.get("appid") != CORPID:
        raise Err(40013, "invalid appid")
    if not q.get("redirect_uri"):
        raise Err(41010, "missing redirect_uri")
    if q.get("response_type") != "code":
        raise Err(40035, "invalid response_type")
    code = secrets.token_hex(16)
    signin_codes[code] = (known_user(q), time.time())
    url, _, frag = q["redirect_uri"].partition("#")
    url += ("&" if "?" in url else "?") + "code=" + code + "&state=" + quote(q.get("state", ""), safe="")
    return url + ("#" + frag if frag else "")


def install(q):
    code = q.get("pre_auth_code", "")
    if code not in pre_codes:
        raise Err(40077, "invalid pre_auth_code")
    if pre_codes.pop(code) < time.time():
        raise Err(42007, "pre_auth_code expired")
    auth = secrets.token_hex(24)
    auth_codes.add(auth)
    return {"auth_code": auth}


def stub_messages(q):
    return {"messages": outbox.get(q["touser"], []) if "touser" in q else outbox}


def cdata(s):
    return "<![CDATA[" + s.replace("]]>", "]]]]><![CDATA[>") + "]]>"


def encrypt(app, text):
    key = base64.b64decode(app["encoding_aes_key"] + "=")
    msg = text.encode("utf-8")
    plain = os.urandom(16) + struct.pack(">I", len(msg)) + msg + CORPID.encode()
    pad = 32 - len(plain) % 32
    cmd = ["openssl", "enc", "-aes-256-cbc", "-K", key.hex(), "-iv", key[:16].hex(), "-nopad"]
    out = subprocess.run(cmd, input=plain + bytes([pad]) * pad, capture_output=True, check=True).stdout
    return base64.b64encode(out).decode()


def callback(q):
    a = agent_of(q.get("agentid"))
    app = APPS[a]
    if "echostr" in q:
        enc = encrypt(app, q["echostr"])
        out = {"echostr": enc}
    else:
        t = q.get("msgtype", "")
        if t not in ("text", "event"):
            raise Err(40008, "invalid msgtype: text or event")
        uid = known_user({"userid": q.get("from", "")})
        if t == "text":
            if not q.get("content"):
                raise Err(44004, "empty content")
            body = "<Content>%s</Content><MsgId>%d</MsgId>" % (cdata(q["content"]), next(msg_ids))
        elif not q.get("event"):
            raise Err(40035, "missing event")
        else:
            body = "<Event>%s</Event><EventKey>%s</EventKey>" % (cdata(q["event"]), cdata(q.get("eventkey", "")))
        enc = encrypt(app, "<xml><ToUserName>%s</ToUserName><FromUserName>%s</FromUserName><CreateTime>%d"
                      "</CreateTime><MsgType>%s</MsgType>%s<AgentID>%s</AgentID></xml>"
                      % (cdata(CORPID), cdata(uid), time.time(), cdata(t), body, a))
        out = {"xml": "<xml><ToUserName>%s</ToUserName><Encrypt>%s</Encrypt><AgentID>%s</AgentID></xml>"
                      % (cdata(CORPID), cdata(enc), cdata(a))}
    ts, nonce = str(int(time.time())), secrets.token_hex(5)
    sig = hashlib.sha1("".join(sorted([app["token"], ts, nonce, enc])).encode()).hexdigest()
    return dict(msg_signature=sig, timestamp=ts, nonce=nonce, **out)


# ---- serving

G, P, GP = ("GET",), ("POST",), ("GET", "POST")
ROUTES = {  # path under /cgi-bin/ -> (handler, HTTP methods, whether it needs access_token)
    "gettoken": (gettoken, G, False),
    "user/create": (user_save(True), P, True), "user/update": (user_save(False), P, True),
    "user/get": (user_get, G, True), "user/delete": (user_delete, G, True),
    "user/batchdelete": (user_batchdelete, P, True), "user/simplelist": (user_simplelist, G, True),
    "user/list": (user_list, G, True), "user/authsucc": (user_authsucc, GP, True),
    "user/getuserinfo": (user_getuserinfo, G, True), "invite/send": (invite_send, P, True),
    "tag/create": (tag_create, P, True), "tag/update": (tag_update, P, True),
    "tag/delete": (tag_delete, G, True), "tag/get": (tag_get, G, True), "tag/list": (tag_list, G, True),
    "tag/addtagusers": (tag_members(True), P, True), "tag/deltagusers": (tag_members(False), P, True),
    "menu/create": (menu_create, P, True), "menu/get": (menu_get, G, True), "menu/delete": (menu_delete, G, True),
    "message/send": (message_send, P, True), "media/upload": (media_upload, P, True),
    "batch/syncuser": (batch_users(False), P, True), "batch/replaceuser": (batch_users(True), P, True),
    "batch/replaceparty": (batch_replaceparty, P, True), "batch/inviteuser": (batch_inviteuser, P, True),
    "batch/getresult": (batch_getresult, G, True),
    "get_jsapi_ticket": (get_jsapi_ticket, G, True), "ticket/get": (ticket_get, G, True),
    "service/get_suite_token": (get_suite_token, P, False),
    "service/get_pre_auth_code": (get_pre_auth_code, GP, False),
    "service/get_permanent_code": (get_permanent_code, P, False),
}
STUBS = {"/stub/install": install, "/stub/messages": stub_messages, "/stub/callback": callback}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"          # answers "Expect: 100-continue" and keeps connections open

    def log_message(self, *args):
        pass

    def do_GET(self):
        url = urlsplit(self.path)
        q = dict(parse_qsl(url.query, keep_blank_values=True))
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        status, location, reply = 200, None, {}
        name = url.path[len("/cgi-bin/"):] if url.path.startswith("/cgi-bin/") else None
        with lock:
            try:
                if url.path == "/connect/oauth2/authorize":
                    status, location = 302, authorize(q)
                elif url.path in STUBS:
                    reply = STUBS[url.path](q)
                elif name in ROUTES:
                    fn, methods, needs_token = ROUTES[name]
                    if self.command not in methods:
                        raise Err(43001 if methods == G else 43002, "require %s method" % methods[0])
                    if needs_token:
                        check_token(q)
                    reply = fn(q, raw, self.headers.get("Content-Type", "")) if fn is media_upload else fn(q, raw)
                else:
                    status, reply = 404, {"errcode": 404, "errmsg": "no such path: " + url.path}
            except Err as e:
                reply = e.reply
            except Exception:                     # a bug here: say so, as the real server's -1 would
                traceback.print_exc()
                status, location, reply = 500, None, {"errcode": -1, "errmsg": "system error"}
            data = b"" if location else json.dumps(reply, ensure_ascii=False).encode("utf-8")  # state is live
        self.send_response(status)
        if location:
            self.send_header("Location", location)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_POST = do_GET


class Server(ThreadingHTTPServer):
    request_queue_size = 64

    def finish_request(self, request, client_address):
        with self.tls.wrap_socket(request, server_side=True) as s:   # TLS handshake in the worker thread
            super().finish_request(s, client_address)

    def handle_error(self, request, client_address):   # quiet about port probes and dropped connections
        if not isinstance(sys.exc_info()[1], (ssl.SSLError, ConnectionError)):
            super().handle_error(request, client_address)


def main():
    crt, key = os.path.join(sys.argv[1], "weixin.crt"), os.path.join(sys.argv[1], "weixin.key")
    os.makedirs(sys.argv[1], exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=qyapi.weixin.qq.com",
                    "-addext", "subjectAltName=DNS:qyapi.weixin.qq.com,DNS:open.weixin.qq.com",
                    "-days", "2", "-keyout", key, "-out", crt], check=True, capture_output=True)
    server = Server(("127.0.0.1", 443), Handler)
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(crt, key)
    server.serve_forever()


if __name__ == "__main__":
    main()
