# Stand-in for the picture scanning core that the C# front end drives through pythonnet: the real
# core can't be had here. A small working replacement, written from its C# callers: it walks real
# folders, asks the C# callback for each picture's colour blocks, matches and groups them, sorts,
# marks, renames and keeps the results, the ignore list and the picture cache in the app data folder.
import datetime
import json
import math
import os

BLOCK_COUNT = 15
PICTURE_EXTENSIONS = ('.png', '.jpg', '.jpeg', '.bmp', '.gif', '.tif', '.tiff')
NORMAL, REFERENCE, EXCLUDED = 0, 1, 2

def format_size(size, delta=False):
    return ('%+d KB' % round(size / 1024.0)) if delta else ('%d KB' % math.ceil(size / 1024.0))

def format_time(timestamp):
    return datetime.datetime.fromtimestamp(timestamp).strftime('%Y/%m/%d %H:%M:%S')

def format_time_delta(seconds):
    return ('-' if seconds < 0 else '+') + str(datetime.timedelta(seconds=round(abs(seconds))))

def picture_dimensions(path):
    try:
        from PIL import Image
        with Image.open(path) as image:
            return image.size
    except Exception:
        return (0, 0)

def blocks_match(blocks1, blocks2):
    """The match percentage of two block lists: 100 less the average colour difference, in
    percent of the largest one. Lists of another length (another grid) don't match."""
    if not blocks1 or len(blocks1) != len(blocks2):
        return 0
    diff = sum(abs(a - b) for c1, c2 in zip(blocks1, blocks2) for a, b in zip(c1, c2))
    return max(0, 100 - round(diff * 100.0 / (len(blocks1) * 3 * 255)))

def normalize_blocks(blocks, dimensions):
    """The callback's grid, whose count of blocks varies with the picture's size (blocks of at least
    one pixel, the remainder dropped), sampled to BLOCK_COUNT x BLOCK_COUNT so that scaled copies
    compare block for block."""
    width = dimensions[0]
    columns = width // max(1, width // BLOCK_COUNT) if width else 0
    if not columns or len(blocks) % columns:
        return blocks
    rows = len(blocks) // columns
    return [blocks[(r * rows // BLOCK_COUNT) * columns + c * columns // BLOCK_COUNT]
            for r in range(BLOCK_COUNT) for c in range(BLOCK_COUNT)]

def parse_blocks(hex_string):
    return [tuple(int(hex_string[i + j:i + j + 2], 16) for j in (0, 2, 4))
            for i in range(0, len(hex_string) - 5, 6)]


class Path(object):
    def __init__(self, path):
        self.path = path

    def __unicode__(self):
        return self.path


class File(object):
    def __init__(self, path, is_ref=0, dimensions=None):
        self.path = Path(path)
        self.is_ref = is_ref
        stat = os.stat(path)
        self.size, self.ctime, self.mtime = stat.st_size, stat.st_ctime, stat.st_mtime
        self.dimensions = tuple(dimensions) if dimensions else picture_dimensions(path)
        self.match = 0

    def rename(self, new_name):
        path = self.path.path
        new_path = os.path.join(os.path.dirname(path), new_name)
        if not new_name or os.sep in new_name or new_name in ('.', '..') or os.path.exists(new_path):
            raise ValueError('cannot rename %s to %r' % (path, new_name))
        os.rename(path, new_path)
        self.path = Path(new_path)

    def value(self, key):
        path = self.path.path
        return [os.path.basename(path).lower(), os.path.dirname(path).lower(), self.size,
                os.path.splitext(path)[1].lower(), self.dimensions[0] * self.dimensions[1],
                self.ctime, self.mtime, self.match][key]

    def to_dict(self):
        return {'path': self.path.path, 'is_ref': self.is_ref, 'dimensions': self.dimensions,
                'match': self.match}


class Group(object):
    def __init__(self, files):
        self.ref = files[0]
        self.dupes = files[1:]

    def __len__(self):
        return len(self.dupes) + 1 if self.ref is not None else 0


class Results(object):
    def __init__(self):
        self.groups = []
        self.dupes = []
        self.marked = set()

    def set_groups(self, groups, marked=()):
        self.groups = groups
        self.dupes = [dupe for group in groups for dupe in group.dupes]
        self.marked = set(marked)

    @property
    def mark_count(self):
        return len(self.marked)

    @property
    def stat_line(self):
        return '%d / %d (%s / %s) duplicates marked.' % (
            len(self.marked), len(self.dupes), format_size(sum(f.size for f in self.marked)),
            format_size(sum(f.size for f in self.dupes)))

    def get_group_of_duplicate(self, dupe):
        for group in self.groups:
            if dupe is group.ref or dupe in group.dupes:
                return group

    def is_markable(self, dupe):
        return dupe is not self.get_group_of_duplicate(dupe).ref and not dupe.is_ref

    def is_marked(self, dupe):
        return dupe in self.marked

    def mark(self, dupe):
        if self.is_markable(dupe):
            self.marked.add(dupe)

    def unmark(self, dupe):
        self.marked.discard(dupe)

    def mark_all(self):
        self.marked = set(f for f in self.dupes if self.is_markable(f))

    def mark_none(self):
        self.marked = set()

    def mark_invert(self):
        self.marked = set(f for f in self.dupes if self.is_markable(f) and f not in self.marked)

    def make_ref(self, dupe):
        group = self.get_group_of_duplicate(dupe)
        if dupe is group.ref:
            return
        old_ref = group.ref
        group.dupes[group.dupes.index(dupe)] = old_ref
        group.ref = dupe
        self.dupes[self.dupes.index(dupe)] = old_ref
        self.marked.discard(dupe)

    def remove_duplicate(self, dupe):
        group = self.get_group_of_duplicate(dupe)
        if dupe is group.ref:
            group.ref = group.dupes.pop(0)
            self.dupes.remove(group.ref)
        else:
            group.dupes.remove(dupe)
            self.dupes.remove(dupe)
        self.marked.discard(dupe)
        if len(group.dupes) == 0:
            group.ref = None
            self.groups.remove(group)

    def value(self, dupe, key):
        """The real value behind the display column `key`, for sorting."""
        return len(self.get_group_of_duplicate(dupe).dupes) if key == 8 else dupe.value(key)

    def sort_dupes(self, key, asc, delta):
        def value(dupe):
            result = self.value(dupe, key)
            if delta and key in (2, 5, 6):
                result -= self.get_group_of_duplicate(dupe).ref.value(key)
            return result
        self.dupes.sort(key=value, reverse=not asc)

    def sort_groups(self, key, asc):
        self.groups.sort(key=lambda group: self.value(group.ref, key), reverse=not asc)


class Folder(object):
    def __init__(self, path, name=None):
        self.path = path
        self.name = name or os.path.basename(path)

    @property
    def dirs(self):
        names = sorted(n for n in os.listdir(self.path) if os.path.isdir(os.path.join(self.path, n)))
        return [Folder(os.path.join(self.path, name)) for name in names]


class Directories(object):
    def __init__(self):
        self.dirs = []
        self.states = {}

    def add_path(self, path):
        path = os.path.abspath(path)
        if not any(root.path == path for root in self.dirs):
            self.dirs.append(Folder(path, path))

    def remove(self, folder):
        self.dirs = [root for root in self.dirs if root.path != folder.path]
        self.states = dict((p, s) for p, s in self.states.items()
                           if p != folder.path and not p.startswith(folder.path + os.sep))

    def state_of_path(self, path):
        while path not in self.states:
            parent = os.path.dirname(path)
            if parent == path:
                return NORMAL
            path = parent
        return self.states[path]

    def get_state(self, folder):
        return self.state_of_path(folder.path)

    def set_state(self, folder, state):
        """The subfolders follow: their own states are dropped."""
        self.states = dict((p, s) for p, s in self.states.items()
                           if not p.startswith(folder.path + os.sep))
        self.states[folder.path] = int(state)

    def files(self):
        """(path, state) of each picture under the root folders, Excluded folders left out."""
        seen = set()
        for root in self.dirs:
            for folder, subfolders, names in os.walk(root.path):
                state = self.state_of_path(folder)
                if state == EXCLUDED or folder in seen:
                    subfolders[:] = []
                    continue
                seen.add(folder)
                subfolders.sort()
                for name in sorted(names):
                    if name.lower().endswith(PICTURE_EXTENSIONS):
                        yield os.path.join(folder, name), state


class MatchFactory(object):
    def __init__(self):
        self.match_scaled = 0


class Scanner(object):
    def __init__(self):
        self.match_factory = MatchFactory()
        self.min_match_percentage = 95

    def get_groups(self, pictures, ignore_list):
        """pictures: (File, blocks) pairs. Each group is a picture with the later ones that match it
        at least min_match_percentage, a picture from a Reference folder first."""
        groups = []
        grouped = set()
        blocks_of = dict(pictures)
        for i, (first, blocks) in enumerate(pictures):
            if first in grouped:
                continue
            files = [first]
            for other, other_blocks in pictures[i + 1:]:
                pair = (first.path.path, other.path.path)
                if other in grouped or pair in ignore_list or pair[::-1] in ignore_list:
                    continue
                if not self.match_factory.match_scaled and other.dimensions != first.dimensions:
                    continue
                percentage = blocks_match(blocks, other_blocks)
                if percentage >= self.min_match_percentage:
                    files.append(other)
            if len(files) > 1:
                grouped.update(files)
                files.sort(key=lambda f: not f.is_ref)
                for f in files[1:]:
                    f.match = blocks_match(blocks_of[files[0]], blocks_of[f])
                files[0].match = max(f.match for f in files[1:])
                groups.append(Group(files))
        return groups


class DupeGuruPE(object):
    def __init__(self, appdata):
        self.appdata = appdata
        if not os.path.isdir(appdata):
            os.makedirs(appdata)
        self.scanner = Scanner()
        self.results = Results()
        self.directories = Directories()
        self.ignore_list = set()
        self.picture_callback = None
        self.picture_cache = self._read('picture_cache.json', {})

    def _path(self, name):
        return os.path.join(self.appdata, name)

    def _read(self, name, default):
        if not os.path.exists(self._path(name)):
            return default
        with open(self._path(name)) as fp:
            return json.load(fp)

    def _write(self, name, data):
        with open(self._path(name), 'w') as fp:
            json.dump(data, fp)

    def SetPictureCallbacks(self, callback):
        self.picture_callback = callback

    def ClearPictureCache(self):
        self.picture_cache = {}

    def Quit(self):
        self._write('picture_cache.json', self.picture_cache)

    def LoadIgnoreList(self):
        self.ignore_list = set(tuple(pair) for pair in self._read('ignore_list.json', []))

    def SaveIgnoreList(self):
        self._write('ignore_list.json', sorted(self.ignore_list))

    def Load(self):
        """The last results with their marks; files gone since are left out, and so are the groups
        they leave with one file."""
        groups, marked = [], []
        for saved_group in self._read('last_results.json', []):
            files = []
            for saved in saved_group:
                if os.path.exists(saved['path']):
                    f = File(saved['path'], saved['is_ref'], saved['dimensions'])
                    f.match = saved['match']
                    files.append(f)
                    if saved.get('marked'):
                        marked.append(f)
            if len(files) > 1:
                groups.append(Group(files))
        self.results.set_groups(groups, (f for f in marked if any(f in g.dupes for g in groups)))

    def Save(self):
        data = []
        for group in self.results.groups:
            saved_group = []
            for f in [group.ref] + group.dupes:
                saved = f.to_dict()
                saved['marked'] = f in self.results.marked
                saved_group.append(saved)
            data.append(saved_group)
        self._write('last_results.json', data)

    def GetDisplayInfo(self, dupe, delta):
        group = self.results.get_group_of_duplicate(dupe)
        path = dupe.path.path
        size, ctime, mtime = format_size(dupe.size), format_time(dupe.ctime), format_time(dupe.mtime)
        if delta and dupe is not group.ref:
            ref = group.ref
            size = format_size(dupe.size - ref.size, True)
            ctime, mtime = format_time_delta(dupe.ctime - ref.ctime), format_time_delta(dupe.mtime - ref.mtime)
        return [os.path.basename(path), os.path.dirname(path), size, os.path.splitext(path)[1][1:],
                '%d x %d' % tuple(dupe.dimensions), ctime, mtime, '%d' % dupe.match,
                '%d' % len(group.dupes)]

    def AddDirectory(self, path):
        self.directories.add_path(path)

    def RemoveDirectory(self, folder):
        self.directories.remove(folder)

    def _get_blocks(self, path):
        """The picture's blocks, from the cache while its modification time is the same."""
        mtime = int(os.stat(path).st_mtime)
        cached = self.picture_cache.get(path)
        if cached is None or cached[0] != mtime:
            hex_string = self.picture_callback(path, BLOCK_COUNT, 0)
            if not hex_string:
                return None
            cached = self.picture_cache[path] = [mtime, hex_string]
        return parse_blocks(cached[1])

    def Scan(self):
        pictures = []
        for path, state in self.directories.files():
            picture = File(path, int(state == REFERENCE))
            blocks = self._get_blocks(path)
            if blocks is not None:
                pictures.append((picture, normalize_blocks(blocks, picture.dimensions)))
        self.results.set_groups(self.scanner.get_groups(pictures, self.ignore_list))
