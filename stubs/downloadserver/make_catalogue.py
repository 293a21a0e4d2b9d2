#!/usr/bin/env python3
"""Builds the sample catalogue of the download server stand-in (stubs/downloadserver) into OUTDIR.

OUTDIR is the root that serve.py serves and, as it is, an offline folder (one *.sepl at its root).
Sources: catalogue/ (copied; a folder named X.package becomes the zip X.package) and secos/<Label>/
(zipped into <Label>.seco). An element with a seco="<Label>" attribute (<SecoPackage> in a product
specification or add-on specification, <ContainedComponent> in a container's manifest) is replaced by
that seco's META-INF/manifest.xml plus <SecoFile file sha256 size>; the .seco goes into secos/ beside the
product specification that names it (an add-on's container into every version folder, contained secos into
the container's secos/). {INSTALL_ROOT}, {HELP_SERVER} and {HELP_DOWNLOAD_PATH} in the sources are filled in.
The files that a stand-in package names in Source: lines go into its .seco beside it, taken from
--repository-service (the built repository service stand-in).

Usage: make_catalogue.py OUTDIR [--install-root DIR] [--help-port N | --help-server URL] [--help-download-path DIR]
                         [--repository-service DIR] [--server-config [FILE] --port N]
"""
import argparse
import hashlib
import os
import re
import shutil
import tempfile
import xml.etree.ElementTree as ET
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
SERVER_CONFIG = '/MachineExpertInstallerServerConfigurationSettings.txt'


def sha256(path):
    with open(path, 'rb') as f:
        return hashlib.sha256(f.read()).hexdigest().upper()


def read(path, values):
    with open(path, encoding='utf-8') as f:
        text = f.read()
    for key, value in values.items():
        text = text.replace('{' + key + '}', value)
    return text


def write(path, text):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'w', encoding='utf-8', newline='\n') as f:
        f.write(text)


def xml_text(root):
    ET.indent(root)
    return '<?xml version="1.0" encoding="utf-8"?>\n' + ET.tostring(root, encoding='unicode') + '\n'


def zip_files(target, files):
    """files: (name in zip, text or bytes); fixed dates, so equal sources give equal bytes and checksums."""
    with zipfile.ZipFile(target, 'w', zipfile.ZIP_DEFLATED) as z:
        for name, data in files:
            info = zipfile.ZipInfo(name, (2024, 1, 1, 0, 0, 0))
            info.compress_type = zipfile.ZIP_DEFLATED
            info.external_attr = 0o644 << 16
            z.writestr(info, data)


def folder_files(folder, values):
    for root, dirs, names in os.walk(folder):
        dirs.sort()
        for name in sorted(names):
            path = os.path.join(root, name)
            yield os.path.relpath(path, folder).replace(os.sep, '/'), read(path, values)


class Secos:
    def __init__(self, workdir, values, sources):
        self.workdir, self.values, self.sources, self.built = workdir, values, sources, {}

    def expand(self, root):
        """Replaces each element with a seco attribute by that seco's entry; returns the secos' paths."""
        paths = []
        for element in [e for e in root.iter() if 'seco' in e.attrib]:
            entry, path = self.build(element.attrib['seco'])
            element.attrib = dict(entry.attrib)
            element[:] = list(entry)
            paths.append(path)
        return paths

    def build(self, label):
        if label not in self.built:
            files = dict(folder_files(os.path.join(HERE, 'secos', label), self.values))
            for package in [text for name, text in files.items() if name.endswith('.msi')]:
                for name in re.findall(r'^Source:[^=]*=(.*)$', package, re.M):
                    files[name] = open(os.path.join(self.sources, name), 'rb').read()
            manifest = ET.fromstring(files['META-INF/manifest.xml'])
            inner = self.expand(manifest)
            files['META-INF/manifest.xml'] = xml_text(manifest)
            files.update(('secos/' + os.path.basename(p), open(p, 'rb').read()) for p in inner)
            path = os.path.join(self.workdir, label + '.seco')
            zip_files(path, sorted(files.items()))
            ET.SubElement(manifest, 'SecoFile', file='secos/' + label + '.seco', sha256=sha256(path), size=str(os.path.getsize(path)))
            self.built[label] = (manifest, path)
        return self.built[label]


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n\n')[0])
    parser.add_argument('outdir')
    parser.add_argument('--install-root', default='/opt/JaldeMex', help='INSTALLDIR base of the Windows Installer stand-in packages')
    parser.add_argument('--help-port', type=int, default=8443, help='port of the help server stand-in (https://localhost:PORT/)')
    parser.add_argument('--help-server', help='URL of the help server instead (http: the content delivery service of help version 3)')
    parser.add_argument('--help-download-path', default='/var/lib/jaldemex-help', help='where the help is installed')
    parser.add_argument('--repository-service', default=os.path.join(HERE, '..', 'repository', 'RepositoryService', 'bin', 'Debug', 'net48'),
                        help='folder of the built repository service stand-in (the RepositoryService package installs it)')
    parser.add_argument('--server-config', nargs='?', const=SERVER_CONFIG, help='write the server URI into this file')
    parser.add_argument('--port', type=int, help='port of serve.py, for --server-config')
    args = parser.parse_args()
    if args.server_config and not args.port:
        parser.error('--server-config needs --port')
    values = {'INSTALL_ROOT': args.install_root.rstrip('/'), 'HELP_SERVER': args.help_server or 'https://localhost:%d/' % args.help_port,
              'HELP_DOWNLOAD_PATH': args.help_download_path}
    out = os.path.abspath(args.outdir)
    source = os.path.join(HERE, 'catalogue')
    with_secos = []
    for root, dirs, names in os.walk(source):
        target = os.path.join(out, os.path.relpath(root, source))
        for name in [d for d in dirs if d.endswith('.package')]:
            dirs.remove(name)
            os.makedirs(target, exist_ok=True)
            zip_files(os.path.join(target, name), folder_files(os.path.join(root, name), values))
        for name in names:
            text = read(os.path.join(root, name), values)
            write(os.path.join(target, name), text)
            if ' seco="' in text:
                with_secos.append(os.path.join(target, name))

    with tempfile.TemporaryDirectory() as workdir:
        secos = Secos(workdir, values, args.repository_service)
        trees = [(path, ET.parse(path).getroot()) for path in with_secos]
        # product specifications (root ProductVersion) first: their folders are the version folders
        trees.sort(key=lambda item: item[1].tag != 'ProductVersion')
        version_folders = []
        for path, root in trees:
            if root.tag == 'ProductVersion':
                version_folders.append(os.path.dirname(path))
            folders = version_folders[-1:] if root.tag == 'ProductVersion' else version_folders
            for seco in secos.expand(root):
                for folder in folders:
                    os.makedirs(os.path.join(folder, 'secos'), exist_ok=True)
                    shutil.copy(seco, os.path.join(folder, 'secos'))
            write(path, xml_text(root))

    product_list = os.path.join(out, 'ProductList.sepl')
    for path in [product_list] + [os.path.join(out, e.attrib['file'])
                                  for e in ET.parse(product_list).getroot().iter('ProductVersionList')]:
        write(path + '.checksum', sha256(path))
    for name in ('JaldeMexSoftwareInstallerSetup.exe', 'Microsoft.net.exe'):
        write(os.path.join(out, 'offlineMedium', name), 'Stand-in for %s on the download server (not a program)\n' % name)

    if args.server_config:
        write(os.path.abspath(args.server_config), 'http://127.0.0.1:%d/\n' % args.port)
    print('catalogue written to ' + out)


if __name__ == '__main__':
    main()
