// The editor's page script: the events that call the control's page functions, and the editing
// functions the control calls. The control sets allowModify, allowLinksDetect, capitalizeFirstLetter,
// transparentSelectionStyleName, dragDropSelectionId, tableDesignStyleName, RESIZE_BAR_CLASS, regex and
// fontUnits after this script.

var selection = document.getSelection ? document.getSelection() : null;
var selectedElm = null;
var resetResizeRectOnSelectionChange = false;
var pendingCommands = {};

function callControl(name, element) {
	if (typeof window[name] == 'function')
		window[name](element);
}

function textModifiedIfAllowed() {
	if (allowModify)
		callControl('textModified');
}

function assignEvents() {
	document.addEventListener('selectionchange', onSelectionChange);
	document.addEventListener('input', onInput);
	document.addEventListener('mouseup', function () { callControl('mouseUp'); });
	document.addEventListener('click', onClick);
	window.addEventListener('scroll', function () { callControl('windowScroll'); });
	setLinksCallbacks();
}

function onSelectionChange() {
	selection = document.getSelection();
	pendingCommands = {};
	var previous = selectedElm;
	selectedElm = null;
	if (selection && selection.rangeCount > 0) {
		var range = selection.getRangeAt(0);
		var node = range.startContainer;
		if (node.nodeType == 1 && range.endOffset - range.startOffset == 1 && node.childNodes[range.startOffset].tagName == 'IMG')
			selectedElm = node.childNodes[range.startOffset];
	}
	if (document.body) {
		if (selectedElm)
			document.body.classList.add(transparentSelectionStyleName);
		else
			document.body.classList.remove(transparentSelectionStyleName);
	}
	if (selectedElm != previous || resetResizeRectOnSelectionChange) {
		resetResizeRectOnSelectionChange = false;
		updateResizeRect(selectedElm || getTable());
	}
	markDesignTables();
	callControl('selectionChange');
}

// A clicked image is selected, as in a picture editor.
function onClick(e) {
	if (e.target && e.target.tagName == 'IMG') {
		var range = document.createRange();
		range.selectNode(e.target);
		selection.removeAllRanges();
		selection.addRange(range);
	}
}

function onInput(e) {
	if (e.inputType == 'insertText' && e.data) {
		if (capitalizeFirstLetter && /[a-z]/.test(e.data))
			capitalizeSentenceStart();
		if (allowLinksDetect && /\s/.test(e.data))
			detectLink();
	}
	textModifiedIfAllowed();
}

// The text of the caret's text node before the caret, and the node.
function textBeforeCaret() {
	var sel = document.getSelection();
	if (!sel || sel.rangeCount == 0 || !sel.isCollapsed || sel.anchorNode.nodeType != 3)
		return null;
	return { node: sel.anchorNode, offset: sel.anchorOffset, text: sel.anchorNode.data.substring(0, sel.anchorOffset) };
}

// A letter typed at the start of a block or after the end of a sentence becomes a capital.
function capitalizeSentenceStart() {
	var before = textBeforeCaret();
	if (!before || !/(^|[.!?]\s+)[a-z]$/.test(before.text))
		return;
	// A letter at the start of its text node follows the node before it, which must end a sentence.
	var previous = before.node.previousSibling;
	if (before.text.length == 1 && previous && !/(^|[.!?]\s*)$/.test(previous.textContent))
		return;
	var data = before.node.data;
	before.node.data = data.substring(0, before.offset - 1) + data.charAt(before.offset - 1).toUpperCase() + data.substring(before.offset);
	document.getSelection().collapse(before.node, before.offset);
}

// The word before the space just typed becomes a link when it matches regex.
function detectLink() {
	var before = textBeforeCaret();
	if (!before || getLinkOf(before.node))
		return;
	var match = /(\S+)\s$/.exec(before.text);
	if (!match || !regex.test(match[1]))
		return;
	var start = before.offset - match[0].length;
	var range = document.createRange();
	range.setStart(before.node, start);
	range.setEnd(before.node, start + match[1].length);
	var anchor = document.createElement('a');
	anchor.href = /^www\./i.test(match[1]) ? 'http://' + match[1] : match[1];
	range.surroundContents(anchor);
	setEventsToLink(anchor);
	var sel = document.getSelection();
	sel.collapse(anchor.nextSibling, 1);
}

function setLinksCallbacks() {
	var links = document.querySelectorAll('a[href]');
	for (var i = 0; i < links.length; i++)
		setEventsToLink(links[i]);
}

function setEventsToLink(anchor) {
	if (!anchor || anchor.editorEvents)
		return;
	anchor.editorEvents = true;
	anchor.addEventListener('mouseenter', function () { callControl('linkMouseEnter', anchor); });
	anchor.addEventListener('mouseleave', function () { callControl('linkMouseLeave', anchor); });
	anchor.addEventListener('click', function () { callControl('linkClick', anchor); });
}

function markDesignTables() {
	var tables = document.getElementsByTagName('table');
	for (var i = 0; i < tables.length; i++)
		if (!tables[i].border || tables[i].border == '0')
			tables[i].classList.add(tableDesignStyleName);
}

// A command run at a caret is a pending toggle until the selection changes.
function execCommandText(command, value) {
	var sel = document.getSelection();
	if (sel && sel.isCollapsed)
		pendingCommands[command] = (pendingCommands[command] || 0) + 1;
	document.execCommand(command, false, value);
	textModifiedIfAllowed();
}

// How many times execCommandText ran the command at the present caret.
function countCommands(command) {
	return pendingCommands[command] || 0;
}

function trim(text, characters) {
	if (text == null)
		return text;
	var start = 0, end = text.length;
	while (start < end && characters.indexOf(text.charAt(start)) >= 0)
		start++;
	while (end > start && characters.indexOf(text.charAt(end - 1)) >= 0)
		end--;
	return text.substring(start, end);
}

function getAlignment() {
	var commands = ['justifyLeft', 'justifyRight', 'justifyCenter', 'justifyFull'];
	for (var i = 0; i < commands.length; i++)
		if (document.queryCommandState(commands[i]))
			return commands[i];
	return '';
}

function getSelectionParentElement() {
	var sel = document.getSelection ? document.getSelection() : null;
	if (!sel || sel.rangeCount == 0)
		return null;
	var node = sel.getRangeAt(0).commonAncestorContainer;
	return node.nodeType == 1 ? node : node.parentNode;
}

// [r, g, b, a] of rgb(), rgba(), #rgb, #rrggbb or transparent.
function ColorToColorArray(color) {
	color = (color || '').trim().toLowerCase();
	if (color == 'transparent')
		return [0, 0, 0, 0];
	var match = /^rgba?\(([^)]*)\)$/.exec(color);
	if (match) {
		var parts = match[1].split(',');
		return [parseInt(parts[0]), parseInt(parts[1]), parseInt(parts[2]), parts.length > 3 ? parseFloat(parts[3]) : 1];
	}
	if (/^#[0-9a-f]{3}$/.test(color))
		color = '#' + color.charAt(1) + color.charAt(1) + color.charAt(2) + color.charAt(2) + color.charAt(3) + color.charAt(3);
	if (/^#[0-9a-f]{6}$/.test(color))
		return [parseInt(color.substr(1, 2), 16), parseInt(color.substr(3, 2), 16), parseInt(color.substr(5, 2), 16), 1];
	return null;
}

function ColorArraysEqual(a, b) {
	if (!a || !b || a.length != b.length)
		return false;
	for (var i = 0; i < a.length; i++)
		if (a[i] != b[i])
			return false;
	return true;
}

// The HTML size marks the text; the marks this command made then get the exact size in fontUnits.
function setFontSize(htmlSize, size, unit) {
	if (unit != fontUnits)
		size = unit == 'pt' ? size * 96 / 72 : size * 72 / 96;
	var earlier = Array.prototype.slice.call(document.querySelectorAll('font[size]'));
	document.execCommand('fontSize', false, htmlSize);
	var fonts = Array.prototype.filter.call(document.querySelectorAll('font[size]'), function (font) { return earlier.indexOf(font) < 0; });
	for (var i = 0; i < fonts.length; i++) {
		var span = document.createElement('span');
		span.style.fontSize = Math.round(size * 10) / 10 + fontUnits;
		while (fonts[i].firstChild)
			span.appendChild(fonts[i].firstChild);
		fonts[i].parentNode.replaceChild(span, fonts[i]);
	}
	textModifiedIfAllowed();
}

function removeFormatting() {
	document.execCommand('removeFormat', false, null);
	textModifiedIfAllowed();
}

function insertOrderedList(type) {
	insertList('insertOrderedList', type);
}

function insertUnorderedList(type) {
	insertList('insertUnorderedList', type);
}

function insertList(command, type) {
	document.execCommand(command, false, null);
	var list = getList();
	if (list && type)
		list.style.listStyleType = type;
	textModifiedIfAllowed();
}

function getList() {
	for (var node = getSelectionParentElement(); node && node.nodeType == 1; node = node.parentNode)
		if (node.tagName == 'OL' || node.tagName == 'UL')
			return node;
	return null;
}

// The list style of the list at the selection; null outside a list.
function getListType() {
	var list = getList();
	if (!list)
		return null;
	return (list.style && list.style.listStyleType) || list.getAttribute('type') || (list.tagName == 'OL' ? 'decimal' : 'disc');
}

function getBlock() {
	for (var node = getSelectionParentElement(); node && node.nodeType == 1; node = node.parentNode)
		if (/^(P|DIV|LI|TD|TH|H[1-6]|BLOCKQUOTE|BODY)$/.test(node.tagName))
			return node;
	return document.body;
}

function getDirection() {
	for (var node = getBlock(); node && node.nodeType == 1; node = node.parentNode)
		if (node.getAttribute('dir'))
			return node.getAttribute('dir').toLowerCase();
	return 'ltr';
}

function formatLtr() {
	getBlock().setAttribute('dir', 'ltr');
	textModifiedIfAllowed();
}

function formatRtl() {
	getBlock().setAttribute('dir', 'rtl');
	textModifiedIfAllowed();
}

function isLtr() {
	return getDirection() == 'ltr';
}

function isRtl() {
	return getDirection() == 'rtl';
}

function getLinkOf(node) {
	for (; node && node != document.body; node = node.parentNode)
		if (node.nodeType == 1 && node.tagName == 'A')
			return node;
	return null;
}

// The link at the selection; with includeSelected, also the one link inside the selection.
function getLink(includeSelected) {
	var sel = document.getSelection();
	if (!sel || sel.rangeCount == 0)
		return null;
	var link = getLinkOf(sel.anchorNode) || getLinkOf(sel.focusNode);
	if (!link && includeSelected) {
		var links = document.querySelectorAll('a');
		for (var i = 0; i < links.length && !link; i++)
			if (sel.containsNode(links[i], true))
				link = links[i];
	}
	return link;
}

function isFullySelected(element) {
	var sel = document.getSelection();
	return !!sel && sel.rangeCount > 0 && sel.toString() == element.textContent;
}

function removeLink() {
	var link = getLink(true);
	if (link) {
		var range = document.createRange();
		range.selectNodeContents(link);
		selection.removeAllRanges();
		selection.addRange(range);
	}
	document.execCommand('unlink', false, null);
	textModifiedIfAllowed();
}

// A mark with the id dragDropSelectionId where a drop at x, y would go.
function showDragCaretOnPosition(x, y) {
	var old = document.getElementById(dragDropSelectionId);
	if (old)
		old.parentNode.removeChild(old);
	var range = document.caretRangeFromPoint(x, y);
	if (!range)
		return;
	var mark = document.createElement('span');
	mark.id = dragDropSelectionId;
	mark.style.borderLeft = '1px solid black';
	range.insertNode(mark);
}
