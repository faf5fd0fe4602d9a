#!/usr/bin/env python3
"""Writes the game's data files (i, p, g0..g8, l, s, b0) into the folder given as argv[1].

Layouts are the ones the game's own readers expect (see the readers named beside each part).
Art and sound are blank placeholders: every image is one flat colour at the size the layout
needs, every sound a short silence. Texts come from texts.txt beside this script (one text per
line, line n is text n, the two characters \\n mean a newline); the tutorial board comes from
tutorial.txt (line 1: the 61 ints of g_tutorialMap, line 2: the 200 ints of g_tutorialChainMap).
All multi-byte values are big-endian. Standard library only.
"""
import os, struct, sys

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = sys.argv[1] if len(sys.argv) > 1 else '.'

T1 = [0] * 3902    # signed bytes
T2 = [0] * 4303    # s16
T3 = [0] * 109     # s32

# ---------------------------------------------------------------- texts (file l, txt_loadGroup)
NTEXTS = 275
def read_lines(name):
    path = os.path.join(HERE, name)
    return open(path, encoding='utf-8').read().split('\n') if os.path.exists(path) else []
lines = read_lines('texts.txt')
texts = [(lines[n] if n < len(lines) and lines[n] else 'T%d' % n).replace('\\n', '\n') for n in range(NTEXTS)]

# Text groups: 0 (start-up, always loaded) holds 0..221 — everything the menus, the in-game menu,
# popups and trophies show; 1 (intro) and 2 (menus) are empty; 3 (game) holds 222..274. An empty
# group still starts at a valid index (222), as txt_loadGroup reads it.
T2[1351:1356] = [0, 222, 222, 222, NTEXTS]

def mutf8(s):
    b = s.encode('utf-8').replace(b'\x00', b'\xc0\x80')
    return struct.pack('>H', len(b)) + b
ltext = b''.join(mutf8(t) for t in texts)
start222 = sum(len(mutf8(t)) for t in texts[:222])
for lang in range(7):                       # one block serves all seven languages
    T3[lang * 4:lang * 4 + 4] = [0, start222, start222, start222]

# ---------------------------------------------------------------- palette (file p, p_loadGlobalPalettes)
def rgb565(c):
    return ((c >> 19) & 31) << 11 | ((c >> 10) & 63) << 5 | ((c >> 3) & 31)
COLOURS = [None, 0xF4F4F4, 0xBA0000, 0xE8E8E8, 0xFFD040, 0x909090, 0x000000, 0xFF8020,
           0xFFFFFF, 0x202020, 0xC02040, 0x30C030, 0x3060F0, 0xF0E020, 0xC040E0, 0x20D0D0,
           0x806040, 0xF0A0A0, 0x60A0FF, 0xA0FF60, 0x8080FF]
(CLEAR, GLYPH, GLYPH_DARK, BOX, BOX_PRESSED, BOX_GREY, BLACK, ORANGE, WHITE, DARK, RED, GREEN,
 BLUE, YELLOW, PURPLE, CYAN, BROWN, PINK, SKY, LIME, LILAC) = range(len(COLOURS))
pfile = bytes([1, len(COLOURS)]) + b''.join(struct.pack('>H', rgb565(c)) for c in COLOURS[1:])

# ---------------------------------------------------------------- bitmap font (fonts 3..7)
# Table layout: see the comment beside p_bmfont_init (src/TalteVan_BmFont.cs).
HEIGHTS = [27, 22, 30, 30, 36]             # fonts 3..7, T1[3870..3874]
T1[3870:3875] = HEIGHTS
FONT_IMAGE0 = 86                           # logical images 86..992 are the font's
extra = sorted({c for t in texts for c in t if ord(c) > 126} | set('ñçêéèàáíóúüöäß…’“”©™'))
chars = [chr(c) for c in range(32, 127)] + extra[:181 - 95]
N = len(chars)
T2[30] = N
T2[36:36 + N] = [ord(c) - 65536 if ord(c) > 32767 else ord(c) for c in chars]

def glyph_shape(c, h):
    """Advance and the placeholder glyph box (x, y, w, h) for one character at line height h."""
    if c in " ":
        adv = h * 3 // 10
    elif c in "il.,:;!|'`":
        adv = h // 4
    elif c in "mwMW@%":
        adv = h * 4 // 5
    elif c.isupper() or c.isdigit():
        adv = h * 11 // 20
    else:
        adv = h // 2
    top, bottom = h // 5, h * 4 // 5      # capitals, digits, ascenders
    if c in ".,":
        top = h * 7 // 10
    elif c in "'\"`’“”":
        bottom = h * 2 // 5
    elif c in "-~=":
        top, bottom = h * 9 // 20, h * 11 // 20
    elif c in "gjpqy":
        top, bottom = h * 2 // 5, h * 19 // 20
    elif c.islower() and c not in "bdfhklt":
        top = h * 2 // 5
    return adv, (1, top, max(1, adv - 2), max(1, bottom - top))

IMAGES = {}    # logical id -> (w, h, colour index)
for f in range(5):
    T2[31 + f] = FONT_IMAGE0 + f * N
    for g, c in enumerate(chars):
        adv, (x, y, w, h) = glyph_shape(c, HEIGHTS[f])
        T1[3 * (N * f + g):3 * (N * f + g) + 3] = [adv, x, y]
        IMAGES[FONT_IMAGE0 + f * N + g] = (w, h, CLEAR if c == ' ' else GLYPH_DARK if f == 3 else GLYPH)
assert FONT_IMAGE0 + 5 * N <= 992 and 15 * N <= 3870

# ---------------------------------------------------------------- images (files g0..g8)
# Logical id == physical slot (T2[1366+id] = id). Physical groups: g0 = 0..991 (everything drawn
# or measured outside the game, and the glyphs), g1 = 992 (the menu group; one unused image, as a
# group needs one), g2 = 993..1123 (game), g3..g8 = eight theme images each from 1124.
T2[1356:1366] = [0, 992, 993, 1124, 1132, 1140, 1148, 1156, 1164, 1172]
T2[1366:1366 + 1172] = range(1172)

def put(ids, w, h, colour):
    for i in ids:
        IMAGES[i] = (w, h, colour)
# Image boxes (gfx_paintImageBox): 8 pieces each, 18 px corners as the 18 px gradient insets imply.
put(range(1, 9), 18, 18, BOX); put(range(10, 18), 18, 18, BOX_PRESSED); put(range(19, 27), 18, 18, BOX_GREY)
put([28], 96, 96, ORANGE)                   # character body (eyes at +-25, mouth at +12)
put([29, 993], 30, 30, WHITE); put([30, 994], 12, 12, BLACK)      # eyes, pupils
put([31, 995, 996], 40, 14, DARK); put([997], 30, 20, DARK)       # mouths
put([32], 160, 60, WHITE); put([33], 120, 48, WHITE); put([34], 90, 36, WHITE)  # intro clouds
put([35], 70, 70, (0, 0, 0, 128))           # dimming tile on a 70 px grid (popup_drawBackground), RGBA
for i, col in zip(range(36, 42), [BLUE, RED, GREEN, YELLOW, PURPLE, CYAN]):
    put([i], 28, 28, col)                   # balls: the pool steps 29 px a ball (controls_TestForFFDirection)
put(range(42, 49), 80, 80, SKY)             # fast-forward / hint / direction buttons
put([49], 64, 64, SKY)                      # pause
put(range(50, 60), 32, 32, BOX_GREY)
put([60, 61], 60, 60, DARK)                 # soft-key backgrounds, 35 px from the corners
put(range(62, 70), 32, 32, WHITE); put([70], 90, 60, SKY); put([71], 32, 32, WHITE)
put([72], 400, 150, YELLOW)                 # logo
put([73], 120, 120, YELLOW)                 # sun, top-right anchored at (360, 100)
put(range(74, 79), 160, 200, BROWN)         # trophies (233 px reserved below the title)
put(range(79, 83), 35, 35, WHITE)           # scroll and page arrows in 99 px buttons
put([83], 400, 120, YELLOW); put([84], 300, 100, ORANGE); put([85], 200, 60, WHITE)  # intro logos
put([998, 1000], 80, 80, BOX); put([999], 80, 80, LIME); put([1001], 40, 40, YELLOW)  # dial bodies
put([1002], 80, 80, PINK); put([1003], 80, 80, GREEN)
for t in range(13):                         # dial faces 1004..1016: bars, so turning shows
    put([1004 + t], 16, 64, [RED, GREEN, BLUE, PURPLE, CYAN, BROWN, DARK, WHITE, DARK][t % 9])
for p in range(18):                         # simple dial frames 1017..1034, locked ones +31
    put([1017 + p], 16, 64, [RED, GREEN, BLUE, PURPLE, CYAN, BROWN][p // 3])
    put([1048 + p], 16, 64, DARK)
put([1076], 12, 12, WHITE); put([1077], 96, 96, YELLOW)           # particle, cursor
put(range(1078, 1097), 16, 16, WHITE); put(range(1097, 1124), 12, 12, YELLOW)  # particles
ROLES = {'border': (32, 64, BROWN), 'half': (48, 24, BROWN), 'top': (48, 16, BROWN),
         'rainbow': (300, 200, LILAC), 'grass': (96, 40, GREEN),
         'cloud1': (160, 60, WHITE), 'cloud2': (120, 48, WHITE), 'cloud3': (90, 36, WHITE)}
for k, base in enumerate(range(1124, 1172, 8)):   # theme order as in board_GetThemedBorder and the rest
    roles = ['border', 'half', 'top', 'rainbow'] + (['cloud1', 'cloud2', 'cloud3', 'grass'] if k == 0
                                                   else ['grass', 'cloud3', 'cloud2', 'cloud1'])
    for j, r in enumerate(roles):
        put([base + j], *ROLES[r])

def image_record(i):
    w, h, col = IMAGES.get(i, (1, 1, CLEAR if i < 993 else BOX_GREY))
    if isinstance(col, tuple):              # palette 255: 4 bytes (R, G, B, A) a pixel
        return struct.pack('>HHB', w, h, 255) + bytes(col) * (w * h) + b'\0'
    return struct.pack('>HHB', w, h, 0) + bytes([col]) * (w * h) + b'\0'
def group_file(n):
    return b''.join(image_record(i) for i in range(T2[1356 + n], T2[1357 + n]))

# ---------------------------------------------------------------- sounds (file s, sfx_loadGroup)
# 27 sounds; group 0 = 0..8 (start-up: menu sounds and both music tracks), group 1 = 9..26 (game).
# Music (4, 5) is a RIFF/WAVE file (type 3), the effects raw IMA ADPCM (type 19, 44100 Hz: a zero
# byte decodes to two zero samples). Sounds the code never plays have type 0 and no bytes.
PLAYED = {3, 4, 5, 7, 8} | set(range(9, 18)) | set(range(21, 27))
def wav_silence(seconds):
    data = bytes(int(44100 * seconds) * 2)
    return (b'RIFF' + struct.pack('<I', 36 + len(data)) + b'WAVEfmt ' +
            struct.pack('<IHHIIHH', 16, 1, 1, 44100, 88200, 2, 16) + b'data' + struct.pack('<I', len(data)) + data)
sfile = b''
T2[2538:2542] = [9, 18, 0, 9]
for i in range(27):
    kind = 3 if i in (4, 5) else 19 if i in PLAYED else 0
    body = wav_silence(0.5) if kind == 3 else bytes(2205) if kind == 19 else b''
    T1[3875 + i], T2[2542 + i], T3[28 + i], T3[82 + i] = kind, i, len(sfile), len(body)
    sfile += body

# ---------------------------------------------------------------- keys (keyPressed, cyrerio_isKey)
# Stored key codes are raw + 10: Back 0 -> 10, pointer 47 -> 57, injected 58..63 -> 68..73
# (up, down, left, right, left soft key = select/OK, right soft key = back).
T2[0:30] = [68, 68,  69, 69,  70, 70,  71, 71,  72, 72, 72,  68, 69,  0, 0,  10, 73, 10,
            72, 72, 72, 72,  73, 10, 73, 10,  10, 73, 10, 73]

# ---------------------------------------------------------------- menus (TalteVan.cs:24-84)
# Element records [type, value, visibility, text] (em_doAction): 1 open menu
# `value`, 2 engine action by id (value 1 = confirm first), 3 game action by text (emi_gameAction),
# 4 on/off option p_options[value], 5 no button.
E = {
    0: (3, 0, 2, 19),     1: (1, 22, 0, 23),    2: (1, 1, 0, 13),     3: (1, 3, 0, 33),
    4: (2, 0, 0, 9),      5: (4, 1, 0, 36),     6: (2, 1, 0, 25),     7: (4, 0, 0, 34),
    8: (2, 1, 2, 8),      9: (4, 14, 0, 35),    10: (2, 0, 0, 10),    11: (3, 1, 0, 45),
    12: (2, 0, 0, 7),     13: (2, 0, 0, 3),     14: (2, 0, 0, 4),     22: (2, 0, 0, 24),
    23: (1, 4, 0, 27),    24: (1, 21, 0, 28),   25: (3, 0, 2, 44),    26: (1, 6, 0, 13),
    27: (1, 7, 0, 62),    28: (1, 17, 2, 27),   29: (1, 18, 2, 28),   30: (3, 1, 2, 200),
    37: (4, 16, 0, 38),   38: (1, 15, 2, 206),  39: (1, 16, 2, 213),  40: (3, 0, 0, 210),
    41: (3, 0, 0, 211),   42: (3, 0, 0, 212),   43: (1, 20, 0, 202),  44: (3, 0, 0, 203),
    45: (5, 0, 2, 203),   46: (3, 1, 2, 204),   47: (3, 0, 2, 205),   48: (1, 24, 0, 206),
    49: (1, 23, 0, 78),   50: (3, 0, 0, 207),   51: (3, 0, 0, 208),   52: (3, 0, 0, 209),
    53: (1, 14, 0, 53),   54: (3, 0, 0, 213),   55: (3, 0, 0, 208),   56: (1, 25, 0, 210),
    57: (1, 26, 0, 211),  58: (1, 27, 0, 212),  59: (1, 28, 0, 203),  60: (1, 29, 0, 207),
}
for k in range(7):
    E[15 + k] = (2, 0, 0, 1 + k)            # languages: texts 1..7 of the picker's own list
for k in range(6):
    E[31 + k] = (1, 8 + k, 0, 47 + k)       # help pages 8..13
for i in range(61):
    T2[2763 + 4 * i:2767 + 4 * i] = E[i]

# Menu records: (type 0, title, [element ids]) or (type 1, title, source, index); source 1 static
# text, 3 emi_getTextBoxText. Menus 15..18 share one record.
SCORES = [59, 56, 57, 58, 60]               # sweeper pages 0..4 = menus 28, 25, 26, 27, 29
M = {
    0: (0, -1, [0, 1, 30, 2, 3, 23, 28, 24, 29, 27, 22, 4]),
    1: (0, 13, [7, 9, 5, 37, 8, 6]),
    2: (0, -1, [10, 25, 26, 11]),
    3: (0, 33, [31, 32, 33, 34, 35, 36, 53, 55, 49]),
    4: (0, 27, SCORES),
    5: (0, 0, list(range(15, 22))),
    6: (0, 13, [7, 9, 5]),
    7: (1, 62, 1, 63),
    14: (1, 53, 3, 14),
    15: (1, 216, 1, 61),
    19: (1, 84, 3, 19),
    20: (0, 202, SCORES),
    21: (1, 28, 3, 21),
    22: (0, 215, [44, 45, 47, 46, 48, 38, 50, 54, 39, 51, 52, 43]),
    23: (1, 78, 1, 64),
    24: (0, 206, [40, 41, 42]),
}
for m in range(8, 14):
    M[m] = (1, 47 + m - 8, 3, m)
for m in range(25, 30):
    M[m] = (1, -1, 3, m)
words, offset = [], {}
for m in sorted(M):
    offset[m] = len(words)
    r = M[m]
    words += [r[0], r[1], len(r[2])] + r[2] if r[0] == 0 else list(r)
for m in (16, 17, 18):
    offset[m] = offset[15]
assert len(words) <= 164, len(words)
T2[2569:2569 + len(words)] = words
T2[2733:2763] = [offset[m] for m in range(30)]

# ---------------------------------------------------------------- b0 (p_getFile_int)
def ints_from(line, n, default):
    v = [int(x) for x in line.split()] if line.strip() else []
    return v if len(v) == n else default
tut = read_lines('tutorial.txt') + ['', '']
tutorial_map = ints_from(tut[0], 61, [12] + [x for d in range(20) for x in (d % 5, d % 6, int(d + 5 in (12, 17)))])
chain_map = ints_from(tut[1], 200, [x for c in range(5) for i in range(20) for x in ((c + i) % 5, i % 6)])
highscores = [v for t in range(5) for v in range(8000, 0, -1000)]
image_idx = [36, 37, 38, 39, 40, 41, 28, 42, 43, 44, 45, 46, 47, 48, 49, 74, 75, 76, 77]
# dialDescription: (image, transform) per type 0..5 and direction 0..5; three frames a type,
# turned half a circle for directions 3..5 (pairs 18..23 double as the dropper's frames).
dials = [x for t in range(6) for d in range(6) for x in (1017 + 3 * t + d % 3, 2 if d >= 3 else 0)]
thresholds = [500 * (k + 1) + 50 * k * k for k in range(40)]
# g_trophyIds: the 15 trophies synced with the achievements (trophy_setOptionIfAchieved, titles 140 + n)
trophies = [4, 5, 6, 10, 14, 21, 34, 39, 40, 42, 43, 44, 45, 46, 47]
b0 = b''.join(struct.pack('>%di' % len(a), *a) for a in
              (highscores, image_idx, dials, tutorial_map, chain_map, thresholds, trophies))
assert len(b0) == 1788

# ---------------------------------------------------------------- write
ifile = (struct.pack('>3902b', *T1) + struct.pack('>4303h', *T2) + struct.pack('>109i', *T3))
files = {'i': ifile, 'p': pfile, 'l': ltext, 's': sfile, 'b0': b0}
files.update(('g%d' % n, group_file(n)) for n in range(9))
os.makedirs(OUT, exist_ok=True)
for name, data in files.items():
    path = os.path.join(OUT, name)
    if not os.path.exists(path) or open(path, 'rb').read() != data:
        open(path, 'wb').write(data)
