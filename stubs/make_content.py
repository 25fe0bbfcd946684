#!/usr/bin/env python3
# Makes the stand-in content under stubs/: package/ (an install package's streaming assets) and
# cdn/ (the resource server's folder). Bundles are zip archives of named assets, as the stand-in
# engine's AssetBundle reads them; VerFile.bytes is the TAB text of ResSyncManager.saveVerFile,
# DES-encrypted as DESCrypto does it (key and IV = DESCrypto.keyss, CBC, PKCS7, Base64).
# Run: python3 stubs/make_content.py   (needs the Python package cryptography)
import base64, hashlib, io, os, shutil, zipfile
from cryptography.hazmat.decrepit.ciphers.algorithms import TripleDES
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, modes

HERE = os.path.dirname(os.path.abspath(__file__))
KEY = b"Wv7kR2pX"

def des(text):
    p = padding.PKCS7(64).padder()
    data = p.update(text.encode()) + p.finalize()
    e = Cipher(TripleDES(KEY * 3), modes.CBC(KEY)).encryptor()
    return base64.b64encode(e.update(data) + e.finalize()).decode()

def bundle(assets):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        for name, text in assets.items():
            z.writestr(zipfile.ZipInfo(name, (2020, 1, 1, 0, 0, 0)), text)
    return buf.getvalue()

GROUND = """<ROOT>
  <GROUND groundId="1">
    <CASES>
      <SCENE_CASES><SCENE sceneId="6001"/></SCENE_CASES>
      <UI_CASES><UI uiName="BagUI"/></UI_CASES>
    </CASES>
    <RESULTS>
      <RESULT type="SCENE" resName="6001"/>
      <RESULT type="UI" resName="Bag"/>
    </RESULTS>
  </GROUND>
  <GROUND groundId="2">
    <CASES><UI_CASES><UI uiName="ShopUI"/></UI_CASES></CASES>
    <RESULTS><RESULT type="SOUND" resName="battle"/></RESULTS>
  </GROUND>
</ROOT>
"""
# name: (id, asset ids, relative path, contents, AsycnVersion)
PACKAGE = {
    "SceneConfig.bundle": (1, "101,102", "res/sceneConfig/", {"ResAsyncGround.xml": GROUND}, 1),
    "SceneGrid.bundle": (2, "201", "res/Scene/grid/", {"6001.xml": "<GRID w=\"2\" h=\"2\">0110</GRID>"}, 1),
    "DungeonData.bundle": (3, "301", "res/dungeonData/", {"dungeon_1.xml": "<DUNGEON id=\"1\"/>"}, 1),
    "DataBytes.bundle": (4, "", "res/data/", {"skill.bytes": "skill data"}, 1),
    "MusicSet.bundle": (5, "501", "res/Sounds/Music/", {"bgm.mp3": "placeholder"}, 1),
    "Common_AtlasprefabAtlas.ab": (6, "601", "res/UIPrefabs/UIRes/", {"Common_Atlas.prefab": "placeholder"}, 1),
    "Loginprefab.bundle": (7, "701", "res/UIPrefabs/", {"Login.prefab": "login v1"}, 1),
    "Oldprefab.bundle": (8, "801", "res/UIPrefabs/", {"Old.prefab": "old"}, 1),
}
# small-package bundles: not in the package (AsycnVersion 0, Update 0), downloaded later
SMALL = {
    "6001unity.unity3d": (20, "2001", "res/Scene/", {"6001.unity": "scene 6001"}, 0),
    "BagprefabPrefab.ab": (21, "2101", "res/UIPrefabs/", {"Bag.prefab": "bag"}, 0),
    "battlemp3.bundle": (22, "2201", "res/Sounds/", {"battle.mp3": "placeholder"}, 0),
}
# the server's version: Loginprefab changed, Shopprefab new, Oldprefab removed
SERVER = dict(PACKAGE)
del SERVER["Oldprefab.bundle"]
SERVER["Loginprefab.bundle"] = (7, "701", "res/UIPrefabs/", {"Login.prefab": "login v2"}, 1)
SERVER["Shopprefab.bundle"] = (9, "", "res/UIPrefabs/", {"Shop.prefab": "shop"}, 1)

def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data if isinstance(data, bytes) else data.encode())

def verfile(rows):
    lines = ["NUM\tTEXT\tTEXT\tTEXT\tTEXT\tNUM\tNUM\tNUM\tNUM\tNUM",
             "BundleId\tBundleName\tAssetIds\tRelativePath\tBundleVersion(MD5)\tBundleSize\tuseCache\tUpdate\tTimeStamp\tAsycnVersion"]
    for name, (bid, ids, rel, data, asycn) in rows.items():
        lines.append("\t".join(map(str, [bid, name, ids, rel, hashlib.md5(data).hexdigest(), len(data), 0, 0, 1700000000, asycn])))
    return des("\n".join(lines) + "\n")

def config(version, assetType):
    return "TEXT\tTEXT\nKey\tValue\ngameVersion\t%d\ngameVersionMsg\t1.0.0.%d\nassetType\t%s\n" % (version, version, assetType)

def build(files, root, into_rows):
    rows = {}
    for name, (bid, ids, rel, assets, asycn) in files.items():
        data = bundle(assets)
        rows[name] = (bid, ids, rel, data, asycn)
        if root:
            write(os.path.join(root, rel, name), data)
    into_rows.update(rows)

for d in ("package", "cdn"):
    shutil.rmtree(os.path.join(HERE, d), ignore_errors=True)
pkg = os.path.join(HERE, "package")
rows = {}
build(PACKAGE, pkg, rows)
build(SMALL, None, rows)
write(os.path.join(pkg, "VerFile.bytes"), verfile(rows))
write(os.path.join(pkg, "Config.bytes"), config(100, "SMALL"))
srv = os.path.join(HERE, "cdn", "Android", "101")
rows = {}
build({k: v for k, v in SERVER.items() if k not in PACKAGE or v != PACKAGE[k]}, srv, rows)
build({k: v for k, v in SERVER.items() if k in PACKAGE and v == PACKAGE[k]}, None, rows)
build(SMALL, srv, rows)
write(os.path.join(srv, "VerFile.bytes"), verfile(rows))
write(os.path.join(srv, "AssetsID.bytes"), "101\t102\t201\t301\t501\t601\t701\n")
write(os.path.join(srv, "res/UIPrefabs/UIData.config"), "<UIData><UI name=\"Login\" bundle=\"Loginprefab.bundle\"/></UIData>\n")
write(os.path.join(HERE, "cdn", "Android", "Config.bytes"), config(101, "SMALL"))
