#!/usr/bin/env python3
"""Sustituto de la API de Desktime (GET /api/v2/json/employee/apps) para probar Prirarix.

Los empleados, por API key, salen de desktime.json con una entrada por fecha y "*" para
cualquier otra. Las apps se agrupan por productividad, cada una bajo su propia clave;
desktimeTime suma las apps sin las entradas "(offline time)" y atWorkTime todas ellas.
Uso: python3 desktime.py [puerto] [datos.json]
"""
import json
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8702
DATA = json.load(open(sys.argv[2] if len(sys.argv) > 2 else __file__.replace('.py', '.json'), encoding='utf-8'))


def seconds(app):
    try:
        return int(app['duration'])
    except (KeyError, TypeError, ValueError):
        return 0


def employee_day(employee, date):
    day = employee['days'].get(date, employee['days']['*'])
    apps = {}
    desktime = at_work = 0
    for productivity, group in day['apps'].items():
        apps[productivity] = {}
        for app in group:
            apps[productivity][app['app']] = dict(app, category_id=app.get('category_id', 0), type=app.get('type', 'app'))
            at_work += seconds(app)
            if '(offline time)' not in app['app']:
                desktime += seconds(app)
    return {'id': employee['id'], 'name': employee['name'], 'email': employee['email'], 'date': date,
            'arrived': date + ' ' + day['arrived'], 'left': date + ' ' + day['left'],
            'desktimeTime': desktime, 'atWorkTime': at_work, 'apps': apps}


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        employee = DATA.get(query.get('apiKey', [''])[0])
        if url.path.rstrip('/') != '/api/v2/json/employee/apps':
            self.reply(404, {'error': {'code': 404, 'message': 'Not found'}})
        elif employee is None:
            self.reply(403, {'error': {'code': 403, 'message': 'Invalid API key'}})
        else:
            self.reply(200, employee_day(employee, query.get('date', [''])[0]))


ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
