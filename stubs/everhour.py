#!/usr/bin/env python3
"""Sustituto de la API de Everhour para probar Prirarix en esta maquina.

Usuarios por API key, proyectos y tareas salen de everhour.json; el estado vive en memoria:
un temporizador por usuario y los registros de hoy, que crecen al detener cada temporizador
(mas el tiempo "logged" que el fichero da como registrado antes de arrancar).
Uso: python3 everhour.py [puerto] [datos.json]
"""
import datetime
import json
import sys
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8701
DATA = json.load(open(sys.argv[2] if len(sys.argv) > 2 else __file__.replace('.py', '.json'), encoding='utf-8'))

TASKS = {t['id']: dict(t, projects=[p['id']]) for p in DATA['projects'] for t in p['tasks']}
timers = {}   # id de usuario -> {"task": id, "started": segundos}
records = {}  # id de usuario -> {id de tarea: [segundos de cada tramo]}
for user in DATA['users'].values():
    for entry in user.get('logged', []):
        records.setdefault(user['id'], {}).setdefault(entry['task'], []).append(entry['time'])


def today():
    return datetime.date.today().isoformat()


def logged_today(uid, task_id):
    return sum(records.get(uid, {}).get(task_id, []))


def timer_json(uid):
    timer = timers.get(uid)
    if timer is None:
        return {'status': 'stopped'}
    task = TASKS[timer['task']]
    return {'status': 'active', 'duration': int(time.time() - timer['started']), 'today': logged_today(uid, task['id']),
            'userDate': today(), 'startedAt': datetime.datetime.fromtimestamp(timer['started']).isoformat(),
            'task': {'id': task['id'], 'name': task['name'], 'projects': task['projects']}}


def stop(uid):
    timer = timers.pop(uid, None)
    if timer is not None:
        records.setdefault(uid, {}).setdefault(timer['task'], []).append(int(time.time() - timer['started']))
    return timer


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def user(self):
        user = DATA['users'].get(self.headers.get('X-Api-Key', ''))
        if user is None:
            self.reply(401, {'code': 401, 'message': 'Invalid API key'})
        return user

    def do_GET(self):
        user = self.user()
        if user is None:
            return
        url = urllib.parse.urlparse(self.path)
        parts = url.path.strip('/').split('/')
        if parts == ['users', 'me']:
            self.reply(200, {'id': user['id'], 'name': user['name'], 'email': user['email']})
        elif parts == ['timers', 'current']:
            self.reply(200, timer_json(user['id']))
        elif len(parts) == 3 and parts[0] == 'users' and parts[2] == 'time':
            query = urllib.parse.parse_qs(url.query)
            uid = int(parts[1]) if parts[1].isdigit() else None
            out = []
            if query.get('from', [today()])[0] <= today() <= query.get('to', [today()])[0]:
                for n, (task_id, times) in enumerate(records.get(uid, {}).items()):
                    out.append({'id': n + 1, 'date': today(), 'user': uid, 'time': sum(times),
                                'task': {'id': task_id, 'name': TASKS[task_id]['name']},
                                'history': [{'id': '%s-%d' % (task_id, i), 'time': t} for i, t in enumerate(times)]})
            self.reply(200, out)
        elif parts == ['projects']:
            self.reply(200, [{k: v for k, v in p.items() if k != 'tasks'} for p in DATA['projects']])
        elif len(parts) == 3 and parts[0] == 'projects' and parts[2] == 'tasks':
            project = next((p for p in DATA['projects'] if p['id'] == parts[1]), None)
            if project is None:
                self.reply(404, {'code': 404, 'message': 'Project not found'})
            else:
                self.reply(200, [TASKS[t['id']] for t in project['tasks']])
        else:
            self.reply(404, {'code': 404, 'message': 'Not found'})

    def do_POST(self):
        user = self.user()
        if user is None:
            return
        body = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))) or b'{}')
        if self.path.rstrip('/') != '/timers':
            self.reply(404, {'code': 404, 'message': 'Not found'})
        elif body.get('task') not in TASKS:
            self.reply(400, {'code': 400, 'message': 'Task is required'})
        else:
            stop(user['id'])
            timers[user['id']] = {'task': body['task'], 'started': time.time()}
            self.reply(200, timer_json(user['id']))

    def do_DELETE(self):
        user = self.user()
        if user is None:
            return
        if self.path.rstrip('/') != '/timers/current':
            self.reply(404, {'code': 404, 'message': 'Not found'})
        elif stop(user['id']) is None:
            self.reply(404, {'code': 404, 'message': 'No active timer'})
        else:
            self.reply(200, {'status': 'stopped'})


ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
