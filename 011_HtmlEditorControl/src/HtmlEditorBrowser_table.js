// The editor's table functions: the table at the selection, its rows and columns, and the resize bars.

function getTable() {
	var node = selectedElm || getSelectionParentElement();
	while (node && node.nodeType == 1) {
		if (node.tagName == 'TABLE')
			return node;
		node = node.parentNode;
	}
	return null;
}

function getTableCell() {
	var node = getSelectionParentElement();
	while (node && node.nodeType == 1 && node.tagName != 'TD' && node.tagName != 'TH')
		node = node.parentNode;
	return node && node.nodeType == 1 ? node : null;
}

function insertTableRow() {
	var cell = getTableCell();
	var table = getTable();
	if (!cell || !table)
		return;
	var row = table.insertRow(cell.parentNode.rowIndex + 1);
	for (var i = 0; i < cell.parentNode.cells.length; i++)
		row.insertCell(i).innerHTML = '<br/>';
	textModifiedIfAllowed();
}

function deleteTableRow() {
	var cell = getTableCell();
	var table = getTable();
	if (!cell || !table)
		return;
	table.deleteRow(cell.parentNode.rowIndex);
	if (table.rows.length == 0)
		table.parentNode.removeChild(table);
	textModifiedIfAllowed();
}

function insertTableColumn() {
	var cell = getTableCell();
	var table = getTable();
	if (!cell || !table)
		return;
	for (var i = 0; i < table.rows.length; i++)
		table.rows[i].insertCell(Math.min(cell.cellIndex + 1, table.rows[i].cells.length)).innerHTML = '<br/>';
	textModifiedIfAllowed();
}

function deleteTableColumn() {
	var cell = getTableCell();
	var table = getTable();
	if (!cell || !table)
		return;
	var index = cell.cellIndex;
	for (var i = 0; i < table.rows.length; i++)
		if (index < table.rows[i].cells.length)
			table.rows[i].deleteCell(index);
	if (table.rows.length == 0 || table.rows[0].cells.length == 0)
		table.parentNode.removeChild(table);
	textModifiedIfAllowed();
}

// One frame of class RESIZE_BAR_CLASS around the element; none without one.
function updateResizeRect(element) {
	var bars = document.querySelectorAll('.' + RESIZE_BAR_CLASS);
	for (var i = 0; i < bars.length; i++)
		bars[i].parentNode.removeChild(bars[i]);
	if (!element || !element.getBoundingClientRect)
		return;
	var rect = element.getBoundingClientRect();
	var bar = document.createElement('div');
	bar.className = RESIZE_BAR_CLASS;
	bar.contentEditable = 'false';
	bar.style.position = 'absolute';
	bar.style.pointerEvents = 'none';
	bar.style.border = '1px dashed #808080';
	bar.style.left = (rect.left + window.pageXOffset) + 'px';
	bar.style.top = (rect.top + window.pageYOffset) + 'px';
	bar.style.width = rect.width + 'px';
	bar.style.height = rect.height + 'px';
	// Outside the body, so the edited HTML does not carry it.
	document.documentElement.appendChild(bar);
}
