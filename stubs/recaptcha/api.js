// Stand-in for the reCAPTCHA widget script (not the real one): puts a checkbox into each
// .g-recaptcha element; ticking it fills the form's g-recaptcha-response field.
document.querySelectorAll('.g-recaptcha').forEach(function (el) {
	var box = document.createElement('input'), field = document.createElement('input');
	box.type = 'checkbox';
	field.type = 'hidden';
	field.name = 'g-recaptcha-response';
	box.onchange = function () { field.value = box.checked ? 'ticked-' + Date.now() : ''; };
	el.append(box, " I'm not a robot", field);
});
