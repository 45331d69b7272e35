// The editor's image functions: the image at the selection and its size.

function getImage() {
	if (selectedElm && selectedElm.tagName == 'IMG')
		return selectedElm;
	var selection = document.getSelection ? document.getSelection() : null;
	if (!selection || selection.rangeCount == 0)
		return null;
	var fragment = selection.getRangeAt(0).cloneContents();
	var images = fragment.querySelectorAll('img');
	if (images.length != 1 || fragment.textContent.trim() != '')
		return null;
	var all = document.getElementsByTagName('img');
	for (var i = 0; i < all.length; i++)
		if (selection.containsNode(all[i], false))
			return all[i];
	return null;
}

// -1, -1 gives the natural size. With keepProportions the image fits within width and height;
// without enlargeSmall a smaller image keeps its natural size.
function setImageSize(img, width, height, keepProportions, enlargeSmall) {
	if (width < 0 && height < 0) {
		img.removeAttribute('width');
		img.removeAttribute('height');
	}
	else {
		var naturalWidth = img.naturalWidth || img.width;
		var naturalHeight = img.naturalHeight || img.height;
		if (keepProportions && naturalWidth > 0 && naturalHeight > 0) {
			var scale = Math.min(width / naturalWidth, height / naturalHeight);
			if (!enlargeSmall && scale > 1)
				scale = 1;
			width = Math.round(naturalWidth * scale);
			height = Math.round(naturalHeight * scale);
		}
		img.width = width;
		img.height = height;
	}
	updateResizeRect(img);
	textModifiedIfAllowed();
}

var isLoaded = true;
assignEvents();
